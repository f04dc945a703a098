/*
 * Holds a caught exception together with a caption, an optional owner and the local time of
 * wrapping. It renders this either as a one-line summary or as a multi-line report with the whole
 * inner chain and the outer stack trace.
 */
using System;

namespace BRARETEC.Exceptions
{
	public class ExceptionWrapper
	{
		public ExceptionWrapper()
		{
		}

		public ExceptionWrapper(Exception baseexception, string info, object owner)
		{
			this.BaseException = baseexception;
			this.Info = info;
			this.Owner = owner;
			this.TimeStamp = DateTime.Now;
		}

		public override string ToString()
		{
			string res = "";
			if (Owner != null)
				res += Owner.ToString() + ": ";
			if (this.BaseException != null)
			{
				// Only CRLF pairs are removed, so "a\r\nb" becomes "ab", while a lone \n stays.
				res += BaseException.Message.Replace("\r\n","") + " ";
				if (this.BaseException.InnerException != null)
					res += this.BaseException.InnerException.Message.Replace("\r\n", "");
			}
			return res;
		}

		public Exception BaseException { get; set; }
		public string Info { get; set; }
		public object Owner { get; set; }
		public DateTime TimeStamp { get; set; }

		public string DetailInfo
		{
			get
			{
				string res = this.TimeStamp.ToString();
				if (Owner != null)
					res += " | " + Owner?.ToString();
				if (this.BaseException != null)
				{
					res += Environment.NewLine + BaseException.Message;
					Exception e = this.BaseException;
					// Walks the whole chain: for A wrapping B wrapping C, it adds two " -> "
					// lines.
					while (e.InnerException != null)
					{
						res += Environment.NewLine + " -> " + e.InnerException.Message;
						e = e.InnerException;
					}
					// Only the outermost exception's stack trace is added.
					res += Environment.NewLine + "StackTrace:" + Environment.NewLine + this.BaseException.StackTrace;
				}
				return res;
			}
		}


	}

}
