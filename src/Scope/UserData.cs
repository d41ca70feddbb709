/*
 * Pairs a logical and physical address with a signed 32-bit parameter value.
 */
using System;

namespace Nano3DriveV1DeviceServices.Scope
{
	public struct UserData
	{
	    public Int32 LogicalAddress;
	    public Int32 PhysicalAddress;
	    public Int32 ParameterValue;
	}
}
