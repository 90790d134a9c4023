/*
 * An exception type for file operation errors, with three constructors that forward to Exception.
 */
using System;
namespace melvimex
{
    /// <summary>
    /// 操作文件时可能产生的异常
    /// </summary>
    public class FileOperateException : Exception
    {
        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public FileOperateException(string message, Exception innerException):base(message,innerException)
        {
        }

        public FileOperateException(string message) : base(message)
        {
        }

        public FileOperateException()
        {
        }
    }


   
}
