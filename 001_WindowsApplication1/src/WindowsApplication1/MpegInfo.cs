namespace WindowsApplication1
{
    /// <summary>
    /// The media file whose details the property grid shows; Window1 also locks on it while it
    /// replaces it.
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
