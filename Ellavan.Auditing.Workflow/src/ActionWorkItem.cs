/*
 * Adapts a plain delegate to IWorkItem: Process runs it, and a null or empty name is replaced by a
 * fresh GUID in 32-hex-digit form.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
	public class ActionWorkItem : IWorkItem
	{
		private readonly Action _action;

		private string _name;

		public ActionWorkItem(Action action, string name = null)
		{
			_action = action;
			SetName(name);
			if (string.IsNullOrEmpty(Name))
			{
				SetName(Guid.NewGuid().ToString("N"));
			}
		}

		public void Process()
		{
			_action();
		}

		public string Name => _name;

		private void SetName(string value)
		{
			_name = value;
		}
	}
}
