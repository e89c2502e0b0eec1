/*
 * An immutable user record: the name, mobile and geo location id are fixed in the constructor.
 */
namespace Welritec.SCMS.Apps.Model
{
    public class User
    {
        public User(string name, string mobile, int geoLocationId)
        {
            Name = name;
            Mobile = mobile;
            GeoLocationId = geoLocationId;
        }

        public string Name { get; }
        public string Mobile { get; }
        public int GeoLocationId { get; }
    }
}
