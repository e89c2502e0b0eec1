namespace Welritec.SCMS.Apps
{
    /// <summary>
    /// Implemented by the platform: the full path of a file in the app's own data folder.
    /// </summary>
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
