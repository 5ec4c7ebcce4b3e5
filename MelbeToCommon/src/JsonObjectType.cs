/*
 * Tags each JsonEntity with the kind of object its data holds. Values are explicit, so stored rows
 * depend on these numbers staying fixed.
 */
namespace MelbeTo.Common
{
    public enum JsonObjectType:int
    {
        Survey=0
        ,Tags = 1
        ,MyTask = 2
        ,StoreTask = 3
        ,UserLocationList = 4
        ,UserEventTypeList =5
        ,UserContactTypeList =6
        ,UserSurveyList = 7
        ,UserProductList = 8
        ,UserCategoryList = 9
        ,SurveyList = 10
        ,Question = 11
        ,QuestionAnswersInitData = 12
        ,UserSessionState = 13
        ,PersistedAnswer = 14
        ,NoteQueueItem = 15
        ,Subscription = 16
        ,MaintenanceNotes = 17
        ,EquipmentSensor = 18
    }
}
