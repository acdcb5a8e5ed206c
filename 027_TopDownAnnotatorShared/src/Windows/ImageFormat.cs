namespace TopDown.Windows
{
    /// <summary>
    /// The file formats WindowsUtility.SaveScreenShot writes.
    /// </summary>
    public enum ImageFormat
    {
        PNG
    }
}
