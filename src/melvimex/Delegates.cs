/*
 * Progress callbacks, each given the object doing the work and its progress as a double.
 */
namespace melvimex
{
    public delegate void AVCParserParsedHandler(AVCParser sender, double progress);

    public delegate void FileOperateProgress(FileOperator sender, double progress);
}
