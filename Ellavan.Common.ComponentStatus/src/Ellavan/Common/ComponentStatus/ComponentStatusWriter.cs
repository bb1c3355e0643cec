/*
 * Writes a component status to the fixed path given at construction, delegating to
 * StreamComponentStatusHelper.
 */
namespace Ellavan.Common.ComponentStatus
{
	public class ComponentStatusWriter : IComponentStatusWriter
	{
		public ComponentStatusWriter(string path)
		{
			this._path = path;
		}

		public void SetStatus(ComponentStatus status)
		{
			StreamComponentStatusHelper.SetStatus(this._path, status);
		}

		private string _path;
	}
}
