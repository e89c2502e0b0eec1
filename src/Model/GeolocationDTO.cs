namespace Welritec.SCMS.Apps.Model
{
    /// <summary>
    /// A constituency or a block as the server lists it.
    /// </summary>
    public class GeolocationDTO
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public GeolocationTypes Type { get; set; }
    }
}
