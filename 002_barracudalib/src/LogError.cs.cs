/*
 * Holds a task label and a message as two settable strings; the parameterless constructor starts
 * both as empty strings rather than null.
 */
namespace barracudalib
{
	public class LogError
	{
		private string task;
		private string message;

		public string Task
		{
			get { return task; }
			set { task = value; }
		}

		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		public LogError()
		{
			this.task = string.Empty;
			this.message = string.Empty;
		}

		public LogError(string task, string message)
		{
			this.task = task;
			this.message = message;
		}
	}
}
