/*
 * Reports the writer's file name, and returns a string when closed.
 */
using System;

namespace Ellavan.Spa.Common.Core.Reports
{
	public interface IFileEventWriter
    {
        String GetFileName();

        String Close();
    }
}
