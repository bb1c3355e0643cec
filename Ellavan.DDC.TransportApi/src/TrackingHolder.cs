/*
 * Holds one tracking Guid, which is Guid.Empty until SetTrackingId runs.
 */
using System;

internal sealed class TrackingHolder
{
	private Guid _trackingId;

	public Guid GetTrackingId()
	{
		return _trackingId;
	}

	public void SetTrackingId(Guid value)
	{
		_trackingId = value;
	}
}
