namespace WindowsApplication1
{
    /// <summary>
    /// The media file whose details the property grid shows; Window1 replaces it while it holds
    /// its minfoLock.
    /// </summary>
    public class MpegInfo
    {
        private string Path_p;

        public MpegInfo()
        {
        }

        public MpegInfo(string path)
        {
            Path_p = path;
        }
    }
}
