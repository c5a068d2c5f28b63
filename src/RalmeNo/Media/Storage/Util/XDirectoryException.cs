/*
 * Defines an exception type derived from XException, whose constructors pass a message and an
 * optional inner exception to the base.
 */
using System;

namespace RalmeNo.Media.Storage.Util
{
    public class XDirectoryException : XException
    {
        /// <summary>
        /// The parameterless form supplies a fixed default message.
        /// </summary>
        public XDirectoryException() 
            : base("an unspecified error occurred for the XSet operation. It is the superclass of all XSet exceptions. "){
        }

        public XDirectoryException(string msg) : base(msg) {}
        public XDirectoryException(string msg, Exception e) : base(msg,e){}
    }
}
