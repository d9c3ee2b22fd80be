/*
 * Holds one validation message with an error flag; when built from an exception it takes the
 * exception's Message and always counts as an error.
 */
using System;

namespace Nordalix.Satsuma.Client
{
	public class ValidationItem
	{
		bool _isError = false;

		string _message = string.Empty;

		public ValidationItem(string message, bool isError)
		{
			_message = message;
			_isError = isError;
		}

		public ValidationItem(Exception exception)
		{
			_message = exception.Message;
			_isError = true;
		}

		public bool IsError
		{
			get { return _isError; }
		}

		public string Message
		{
			get { return _message; }
		}
	}
}
