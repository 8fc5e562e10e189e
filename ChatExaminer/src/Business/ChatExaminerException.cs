/*
 * Defines an application exception that carries class, method and message text as public string
 * fields, built from another exception.
 */
using System;

namespace ChatExaminer.Business
{
	/// <summary>
	/// Summary description for ChatExaminerException.
	/// </summary>
	public class ChatExaminerException : System.ApplicationException
	{
        public string Class;
        public string Method;
        public string AplicationMessage;

		public ChatExaminerException(Exception ex)
		{
        }
	}
}
