/*
 * Declares the payload types published through the MvvmCross messenger, so view models and
 * services can notify each other without holding references to one another. Each type passes its
 * sender to the MvxMessage base and copies its constructor arguments into public fields, which
 * subscribers read and can also overwrite. Several groups share keys: the upload messages identify
 * a survey run by a survey id plus a Guid, question-related messages carry a question id, and the
 * note and contact updates pair the changed record with a LocationAccountQueueItem.
 */
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using System;
using System.Collections.Generic;

namespace MelbeTo.Core.Helpers
{
	/// <summary>
	/// Carries the video file name together with the survey id and question index it is linked to.
	/// </summary>
	public class VideoTakenMessage : MvxMessage
	{
		public VideoTakenMessage(object sender, string fileName, string surveyId, int questionIndex) : base(sender)
		{
			FileName = fileName;
			SurveyId = surveyId;
			CurrentQuestionIndex = questionIndex;
		}

		public string FileName;
		public int CurrentQuestionIndex;
		public string SurveyId;
	}

	/// <summary>
	/// Messages like this one carry no data beyond the sender, so subscribers react to the type
	/// alone.
	/// </summary>
	public class SplashScreenMessage : MvxMessage
	{
		public SplashScreenMessage(object sender) : base(sender)
		{ }
	}

	public class ShowReferenceImagesMessage : MvxMessage
	{
		public ShowReferenceImagesMessage(object sender, string questionId, string surveyId, Guid id) : base(sender)
		{
			QuestionId = questionId;
			SurveyId = surveyId;
			Id = id;
		}

		public string QuestionId;
		public string SurveyId;
		public Guid Id;
	}

	public class ReloadAttachmentImagesMessage : MvxMessage
	{
		public ReloadAttachmentImagesMessage(object sender, string deletedImageURI, string surveyId) : base(sender)
		{
			DeletedImageURI = deletedImageURI;
			SurveyId = surveyId;
		}

		public string SurveyId;
		public string DeletedImageURI;
	}

	public class ToggleMenuMessage : MvxMessage
	{
		/// <summary>
		/// The parameter has the same name as the field, so the assignment needs this. to reach the
		/// field.
		/// </summary>
		public ToggleMenuMessage(object sender, bool Show) : base(sender)
		{
			this.Show = Show;
		}
		public bool Show;
	}
	public class HierarchyUpdatedMessage : MvxMessage
	{
		public HierarchyUpdatedMessage(object sender) : base(sender)
		{ }
	}
	public class NoteUpdatedMessage : MvxMessage
	{
		public NoteUpdatedMessage(object sender, UserLocationNote note, LocationAccountQueueItem aqi) : base(sender)
		{
			Note = note;
			AccountQueueItem = aqi;
		}
		public UserLocationNote Note;
		public LocationAccountQueueItem AccountQueueItem;
	}

	public class ContactUpdatedMessage : MvxMessage
	{
		public ContactUpdatedMessage(object sender, UserLocationContact contact, LocationAccountQueueItem aqi) : base(sender)
		{
			Contact = contact;
			AccountQueueItem = aqi;
		}
		public UserLocationContact Contact;
		public LocationAccountQueueItem AccountQueueItem;
	}

	public class MultipleChoiceUpdatedMessage : MvxMessage
	{
		public MultipleChoiceUpdatedMessage(object sender, AnswerListVO selectedAnswer, string questionId) : base(sender)
		{
			SelectedAnswer = selectedAnswer;
			QuestionId = questionId;
		}
		public AnswerListVO SelectedAnswer;
		public string QuestionId;
	}
	public class TempCapturedMessage : MvxMessage
	{
		public TempCapturedMessage(object sender, string questionId) : base(sender)
		{
			QuestionId = questionId;
		}
		public string QuestionId;

	}
	public class NextTempProductMessage : MvxMessage
	{
		public NextTempProductMessage(object sender, ProductListVO product) : base(sender)
		{
			this.Product = product;
		}
		public ProductListVO Product;
	}

	public class MultipleSelectUpdatedMessage : MvxMessage
	{
		public MultipleSelectUpdatedMessage(object sender, IList<ProductListVO> selectedProducts, string questionId) : base(sender)
		{
			SelectedProducts = selectedProducts;
			QuestionId = questionId;
		}
		public IList<ProductListVO> SelectedProducts;
		public string QuestionId;
	}

	public class ProductSelectUpdatedMessage : MvxMessage
	{
		public ProductSelectUpdatedMessage(object sender, ProductListVO selectedProduct) : base(sender)
		{
			SelectedProduct = selectedProduct;
		}
		public ProductListVO SelectedProduct;
	}
	public class MultipleSelectFollowUpUpdatedMessage : MvxMessage
	{
		/// <summary>
		/// When callers leave them out, SortOrder is 1 and InRange is true. The constructor always
		/// assigns InRange, so the field initializer below has no lasting effect.
		/// </summary>
		public MultipleSelectFollowUpUpdatedMessage(object sender, Packet packet, int sortOrder = 1, bool InRange = true) : base(sender)
		{
			Packet = packet;
			SortOrder = sortOrder;
			this.InRange = InRange;
		}

		public Packet Packet;
		public bool InRange = true;
		public int SortOrder;
	}

	public class AddNoteCommandMessage : MvxMessage
	{
		public AddNoteCommandMessage(object sender, string questionId, Guid uniqueId) : base(sender)
		{
			QuestionId = questionId;
			UniqueId = uniqueId;
		}
		public string QuestionId;
		public Guid UniqueId;
	}

	public class NoteAddedMessage : MvxMessage
	{
		public NoteAddedMessage(object sender, string feedback, bool multiSelectWithFollowUp, string productName, int index) : base(sender)
		{
			FeedbackText = feedback;
			MultiSelectWithFollowUp = multiSelectWithFollowUp;
			ProductName = productName;
			Index = index;
		}
		public string FeedbackText;
		public bool MultiSelectWithFollowUp;
		public string ProductName;
		public int Index;
	}

	public class DataLoadedMessage : MvxMessage
	{
		/// <summary>
		/// Holds the raw JSON response as text along with its DataPacketType, and subscribers do
		/// their own deserializing.
		/// </summary>
		public DataLoadedMessage(object sender, string json, DataPacketType type) : base(sender)
		{
			ResponseJSONData = json;
			this.DataPacketType = type;
		}

		public string ResponseJSONData;
		public DataPacketType DataPacketType;
	}

	public class UploadFinishedMessage : MvxMessage
	{
		public UploadFinishedMessage(object sender, string SurveyId, Guid Id) : base(sender)
		{
			this.SurveyId = SurveyId;
			this.Id = Id;
		}

		public string SurveyId;
		public Guid Id;
	}
	public class StartBackgroundMessage : MvxMessage
	{
		public StartBackgroundMessage(object sender, bool runContinuous) : base(sender)
		{
			RunContinuous = runContinuous;
		}
		public bool RunContinuous;
	}
	public class UploadFailedMessage : MvxMessage
	{
		/// <summary>
		/// IsError defaults to true. Passing false gives a message whose IsError is false while
		/// Error still holds the given text.
		/// </summary>
		public UploadFailedMessage(object sender, string SurveyId, Guid Id, string error, bool isError = true) : base(sender)
		{
			this.SurveyId = SurveyId;
			this.Id = Id;
			Error = error;
			IsError = isError;
		}

		public string SurveyId;
		public Guid Id;
		public string Error;
		public bool IsError = true;
	}

	/// <summary>
	/// The ready, finished and failed upload messages all identify the survey run by the same
	/// SurveyId and Guid pair.
	/// </summary>
	public class SurveyReadyForUpload : MvxMessage
	{
		public SurveyReadyForUpload(object sender, string SurveyId, Guid Id) : base(sender)
		{
			this.SurveyId = SurveyId;
			this.Id = Id;
		}

		public string SurveyId;
		public Guid Id;
	}

    public class UserDataLoadingCompleteMessage : MvxMessage
    {
        public UserDataLoadingCompleteMessage(object sender) : base(sender)
        { }
    }

    public class DataFailedToLoadMessage : MvxMessage
	{
		/// <summary>
		/// The constructor replaces the empty-string initializer, so ErrorReason is null when a
		/// null reason is passed.
		/// </summary>
		public DataFailedToLoadMessage(object sender, string reason) : base(sender)
		{
			ErrorReason = reason;
		}
		public string ErrorReason = string.Empty;
	}

	public class LoginCompleteMessage : MvxMessage
	{
		public LoginCompleteMessage(object sender) : base(sender)
		{ }
	}
	public class BackgroundProcessingComplete : MvxMessage
	{
		public BackgroundProcessingComplete(object sender) : base(sender)
		{}
	}
	public class LocationLoadedMessage : MvxMessage
	{
		/// <summary>
		/// The list is stored by reference, so later changes made to it are visible through this
		/// message.
		/// </summary>
		public LocationLoadedMessage(object sender, IList<UserLocation> locationList) : base(sender)
		{
			LocationList = locationList;
		}
		public IList<UserLocation> LocationList;
	}


	public class ShowSelectedQuestionViewModelMessage : MvxMessage
	{
		/// <summary>
		/// Carries the selected question index, whether it is the last question, and a string key.
		/// </summary>
		public ShowSelectedQuestionViewModelMessage(object sender, int selectedIndex, bool isLastQuestion, string key) : base(sender)
		{
			SelectedIndex = selectedIndex;
			IsLastQuestion = isLastQuestion;
			Key = key;
		}
		public string Key;
		public int SelectedIndex;
		public bool IsLastQuestion;
	}

	public class ScrollToRowMessage : MvxMessage
	{
		/// <summary>
		/// Identifies the target row both by its index and by its question id.
		/// </summary>
		public ScrollToRowMessage(object sender, int questionIndex, string questionId) : base (sender)
		{
			QuestionIndex = questionIndex;
			QuestionId = questionId;
		}
		public int QuestionIndex;
		public string QuestionId;
	}
}
