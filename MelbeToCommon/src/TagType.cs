/*
 * Pairs each hierarchy level's upper-case tag type code with a title-case counterpart. Tag type
 * strings are compared against the upper-case codes, as in UserLocation.GetCompanyId.
 */
namespace MelbeTo.Common
{
	public static class TagType
	{
        public const string COMPANY = "COMPANY";
        public const string COMPANYDISPLAYNAME = "Company";
        public const string DIVISION = "DIVISION";
        public const string DIVISIONDISPLAYNAME = "Division";
        public const string TEAM="TEAM";
        public const string TEAMDISPLAYNAME="Team";
        public const string TERRITORY="TERRITORY";
        public const string TERRITORYDISPLAYNAME="Territory";
        public const string LOCATION = "LOCATION";
       public const string LOCATIONDISPLAYNAME = "Location";

	}
}
