/*
 * Mirror native records: parallel name and power arrays plus their count.
 */
using System;

internal struct CompositeDimension {
	public IntPtr dimensions;
	public IntPtr powers;
	public IntPtr size;
}

internal struct CompositeUnit {
	public IntPtr units;
	public IntPtr powers;
	public IntPtr size;
}
