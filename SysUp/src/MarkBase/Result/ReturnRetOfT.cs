/*
 * Extends the result with a typed payload. Constructors that take only a message set code 1, so
 * isError is true. The data-only constructor leaves code 0, so a payload result counts as a
 * success.
 */
namespace MarkBase.Result
{
	public class ReturnRet<T> : ReturnRet
	{
		protected T data;

		/// <summary>
		/// 返回数据集
		/// </summary>
		public T Data
		{
			get { return data; }
			set { data = value; }
		}

		public ReturnRet()
		{
			this.code = 0;
		}

		public ReturnRet(string errorMsg) : this(1, errorMsg)
		{
		}

		public ReturnRet(int code, string errorMsg)
		{
			this.code = code;
			this.message = errorMsg;
		}
		/// <summary>
		/// Sets code, message and data together, for a result that carries both a payload and an
		/// explicit code.
		/// </summary>
		public ReturnRet(int code, T data, string errorMsg)
		{
			this.code = code;
			this.message = errorMsg;
			this.data = data;
		}
		public ReturnRet(T data)
		{
			this.data = data;
		}
	}
}
