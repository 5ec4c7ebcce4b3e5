using Microsoft.AppCenter.Crashes;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.Services
{

	public static class CommonService
	{
		/// <summary>
		/// Creates the upload packet file for Survey and attachment images. When we are here, we already ensured 
		/// that there is no pending upload in progress and is validated.
		///
		/// Before we called this method:
		///		Survey was double checked to be in PendingUpload state.
		///			There was a check multiple places when submit was clicked (Survey Details View, Location Details View)
		///			Before background upload was attempted and double checked here to see if it is in pending upload state
		///		Check was done to see if this survey was not already uploaded (or being uploaded). This check happened at all places 
		///		when survey result was checked (Done status upon survey completion; HomeViewModel, SurveyDetailsViewModel, BackgroundUpload)
		///		Done statuses are listed below for reference
		///			UploadState.PendingUpload - Ready to be uploaded
		///			UploadState.Error - Acknowledged from the server that the result was uploaded but there were errors while the result was uploaded.
		///		
		///			UploadState.Uploaded - Should never reach here because this is described as "Acknowledged from server that the result was uploaded successfully".
		///			Hence there would be no need to upload again.
		///		
		/// </summary>
		/// <param name="surveyId"></param>
		/// <param name="id"></param>
		public static bool CreateUploadPacketFileForSurvey(string surveyId, Guid id, string dateTimeNow)
		{
			UserSessionState userSessionState = AppContext.GetAppContext().UserSessionState;

			if (!(userSessionState.CurrentAnswerList.ContainsKey(id)) || userSessionState.CurrentAnswerList[id].SurveyUploadStatus == UploadState.Uploaded || userSessionState.CurrentAnswerList[id].SurveyUploadStatus == UploadState.ProcessingUpload)
			{
				bool surveyKnown = userSessionState.CurrentAnswerList.ContainsKey(id);
				string currentState = surveyKnown ? userSessionState.CurrentAnswerList[id].SurveyUploadStatus.ToString() : "unknown";

				// Let us be sure to log the error somewhere so we know something is wrong.
				// This should never happen if the application logic is correct but record it
				// for potential debugging later.
				Exception ex = new Exception("Survey " + surveyId + " is not in PendingUpload state and cannot be uploaded. Current state of survey is " + currentState);
                Crashes.TrackError(ex, new Dictionary<string, string>{ { "Severity", "Warning"} });

				// set the status back to something we can upload later
				if (surveyKnown)
				{
					userSessionState.CurrentAnswerList[id].SurveyUploadStatus = UploadState.Error;
				}
				return false;
			}

			// Survey becomes in progress with Upload
			userSessionState.CurrentAnswerList[id].SurveyUploadStatus = UploadState.ProcessingUpload;

			var filesystem = Mvx.Resolve<IMvxFileStore>();

			filesystem.EnsureFolderExists(Constants.SurveyFolderName(surveyId, id));

			//Note: The format of packet list should still conform to "[{"Key":"1592-1234","Value":{<<<packet object

			var jsonPacketList = JsonConvert.SerializeObject(userSessionState.GetSurveyPacketList(id));

			string fileName = filesystem.PathCombine(Constants.SurveyFolderName(surveyId, id), Constants.SurveyFileName(surveyId, id, dateTimeNow));
			if (filesystem.Exists(fileName))
			{
				// Deletes the file since we are about to create one
				filesystem.DeleteFile(fileName);
			}

			// Create a new file (always use a new file name for transaction in process)
			filesystem.WriteFile(fileName, jsonPacketList);

			return true;
		}
	}
}
