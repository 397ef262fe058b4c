/*
 * Name and value pair; AddUserData prepends one to ResponseData.User.
 */
namespace QUARORO.Sci.Xml
{
    public class UserData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
