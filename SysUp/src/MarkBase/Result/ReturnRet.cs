/*
 * Carries an operation's outcome as a numeric code plus a message. Code 0 means success and any
 * other value means an error, which is what isError checks. The message-only constructor sets code
 * 1, and Ok hands out a single shared instance.
 */
namespace MarkBase.Result
{
	public class ReturnRet
	{
		protected int code = 0;

		protected string message;

		/// <summary>
		/// This instance is shared, so setting Code or Message on it changes what every later Ok()
		/// returns.
		/// </summary>
		private static ReturnRet _ok = new ReturnRet();
		public ReturnRet()
		{
		}
		public ReturnRet(string message)
			: this(1, message)
		{
		}

		public ReturnRet(int code, string message)
		{
			this.code = code;
			this.message = message;
		}
		/// <summary>
		/// 返回码，非0表示异常信息
		/// </summary>
		public int Code
		{
			get { return code; }
			set { code = value; }
		}

		/// <summary>
		/// 返回的异常信息
		/// </summary>
		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		public bool isError()
		{
			return this.code != 0;
		}
		/// <summary>
		/// 返回一个空数据
		/// </summary>
		public static ReturnRet Ok()
		{
			return _ok;
		}
	}
}
