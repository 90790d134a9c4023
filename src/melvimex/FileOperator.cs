using System;
using System.Security.Cryptography;

namespace melvimex
{
    /// <summary>
    /// The is_cancel flag is set by Cancel and is never reset by any code in this class.
    /// </summary>
    public class FileOperator
    {
        private Boolean is_cancel;
        public event FileOperateProgress OnUpdateProgress;
        public FileOperator()
        {
            is_cancel = false;
        }
        public void Cancel()
        {
            is_cancel = true;
        }
    }
}
