namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// One file of a DOWNLOAD_MULTIPLE frame, its content in base64.
    /// </summary>
    public class FileItem
    {
        public string filename;
        public string base64;
    }
}
