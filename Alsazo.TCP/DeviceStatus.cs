/*
 * Names three kinds of change to a device: added, removed or updated.
 */
namespace Alsazo.TCP
{
	internal enum DeviceStatus
	{
		Added = 0,
		Removed,
		Updated
	}
}
