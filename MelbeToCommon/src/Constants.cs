using System;

namespace MelbeTo.Common
{
    /// <summary>
    /// Endpoint templates carry the SERVER_URL placeholder, which has to be replaced with
    /// DEV_SERVER or PROD_SERVER before any request is made.
    /// </summary>
    public static class Constants
    {      
        /******************************************************
                            Server URL's
        ******************************************************/
        public const string DEV_SERVER = "dev01.surveyportal.example";
        public const string PROD_SERVER = "www.surveyportal.example";

        public const string MELBETO_USER_URL = "http://SERVER_URL/mobileapi/user/";
        public const string MELBETO_BASE_URL = "http://SERVER_URL/";
        public const string MELBETO_LOGIN_URL = "http://SERVER_URL/mobileapi/user/token";
        /// <summary>
        /// Built from MELBETO_USER_URL at compile time, so editing the user URL also moves this
        /// endpoint.
        /// </summary>
        public const string MELBETO_IMPORTDATA_URL = MELBETO_USER_URL + "InitDataNew";
        /* used to retreive any type of question general, product etc*/

        public const string MELBETO_GENERAL_URL =
            "http://SERVER_URL/mobileapi/questions/general/";

        public const string MELBETO_PRODUCTS_URL =
            "http://SERVER_URL/mobileapi/questions/product/";

        /// <summary>
        /// These paths use "MobileApi" while the others use "mobileapi"; keep the casing as it is,
        /// since a case-sensitive server could treat them as different routes.
        /// </summary>
        public const string MELBETO_SURVEY_QUESTIONS_URL =
            "http://SERVER_URL/MobileApi/questions/getSurveyQuestions/";

        public const string MELBETO_PRODUCTS_LIST_URL =
            "http://SERVER_URL/MobileApi/questions/getProducts/";

        public const string BOARDROOM_URL = "http://SERVER_URL/applander.aspx";

        public const string MELBETO_PACKET_CREATE = "http://SERVER_URL/mobileapi/packet/CreateV2";
        public const string MELBETO_UPLOAD_MEDIA = "http://SERVER_URL/mobileapi/packet/uploadMedia/";

        /// <summary>
        /// Digits only with no formatting, so it can be handed straight to a dialer.
        /// </summary>
        public const string MELBETO_SUPPORT_PHONE = "15555550100";
        public const string MELBETO_SUPPORT_EMAIL = "support@surveyportal.example";

        public const string MELBETO_VERSION_INFO_URL = "http://SERVER_URL/mobileapi/user/versionInfo";

        public const string MELBETO_UPLOAD_PACKET_URL = "http://SERVER_URL/mobileapi/Packet/UploadPacket/";

        public const string MELBETO_HEART_BEAT_URL = "http://SERVER_URL/mobileapi/user/TestApiServerV2";

        public const string MELBETO_UPLOAD_LOG_FILE_URL = "http://SERVER_URL/mobileapi/Packet/UploadFile/";

        public const string MELBETO_PACKET_URL = "http://SERVER_URL/mobileapi/Packet/";

        public const string MELBETO_LOCATION_URL = "http://SERVER_URL/mobileapi/Location/";

        public const string SQLITE_DB_FILE = "melbeto.sql";

        /// <summary>
        /// Produces "Survey{surveyId}_{id}", for example "Survey12_&lt;guid&gt;". The file and zip
        /// names below extend this same stem, so all three have to stay in step.
        /// </summary>
        public static string SurveyFolderName(string surveyId, Guid id)
        {
            return "Survey" + surveyId + "_" + id.ToString();
        }

        /// <summary>
        /// For example "Survey12_&lt;guid&gt;-{timestamp}.txt". The timestamp is inserted verbatim,
        /// so it must not contain characters that are invalid in file names.
        /// </summary>
        public static string SurveyFileName(string surveyId, Guid id, string timestamp)
        {
            return "Survey" + surveyId + "_" + id.ToString() + "-" + timestamp + ".txt";
        }

        public static string SurveyZipFileName(string surveyId, Guid id, string timestamp)
        {
            return "Survey" + surveyId + "_" + id.ToString() + "-" + timestamp + ".zip";
        }
        //Used when iphone/ipad sync the survey question.
        //So that Admin portal can store the images in the folder while packet gets uploaded which contains surveyid 
        //the folder name would be like 
        //Survey{0}_{1}_ReferenceImages. where the question id would be {1} in this example 
        public static string ReferenceImagesFolderName(string surveyId, string questionId)
        {
            return "Survey" + surveyId + "_" + questionId + "_ReferenceImages";
        }

        /// <summary>
        /// These are static fields, not const, so they can be reassigned at runtime.
        /// </summary>
        public static string UploadDirectoryName = "Uploads";
        public static string ThumbnailDirectoryName = "Thumbnails";
    }
}
