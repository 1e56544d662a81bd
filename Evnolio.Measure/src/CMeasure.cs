/*
 * Declares each native entry point of the measurement library twice, once against the 64-bit DLL
 * and once against the 32-bit DLL, and exposes one public wrapper per entry point that picks
 * between the two by the process pointer size. Callers pass registry and converter handles,
 * pointers to CompositeUnit structs in unmanaged memory, ANSI strings and ref slots, and the
 * native side writes its results and an error-message pointer into those slots. A handle from
 * newStandardRegistry must exist before any call that takes a registry, and native-built results
 * go back through the delete and erase functions these wrappers also expose.
 */
using System.Runtime.InteropServices;
using System;

/// <summary>
/// Holds no state: every member is static, and the public wrappers only select between the two
/// imported copies of each function.
/// </summary>
internal class CMeasure {

	/// <summary>
	/// Resolved through the runtime's native library search on the first call of an entry point
	/// bound to it, so a process that only goes through the wrappers below loads just the DLL
	/// matching its bitness.
	/// </summary>
	const string Dll_Name_x64 = "Evnolio.Measure.C.x64.dll";
	const string Dll_Name_Win32 = "Evnolio.Measure.C.Win32.dll";


	/// <summary>
	/// Every entry point is imported twice with the same EntryPoint and signature, once per DLL;
	/// the C# names differ by suffix because one class cannot hold two methods with the same
	/// signature. Cdecl has to match the native exports, which matters for the 32-bit DLL where
	/// conventions differ. The returned registry pointer is later given to deleteRegistry.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="newStandardRegistry", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern /* Registry* */ IntPtr newStandardRegistry64();
	[DllImport(Dll_Name_Win32, EntryPoint="newStandardRegistry", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern /* Registry* */ IntPtr newStandardRegistry32();
    
	/// <summary>
	/// from and to point to CompositeUnit structs in unmanaged memory; err is passed by reference
	/// so the native side can leave a non-zero message pointer in the caller's variable when it
	/// fails. A returned converter is released with deleteConverter.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="getConverterFor", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern /* Converter* */ IntPtr getConverterFor64(/* Registry* */ IntPtr r, /* CompositeUnit* */ IntPtr from, /* CompositeUnit* */ IntPtr to, ref /* Error* */ IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="getConverterFor", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern /* Converter* */ IntPtr getConverterFor32(/* Registry* */ IntPtr r, /* CompositeUnit* */ IntPtr from, /* CompositeUnit* */ IntPtr to, ref /* Error* */ IntPtr err);
    


	/// <summary>
	/// value goes in by value and the converted number comes back through result, which the caller
	/// uses only after checking err.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="convertWith", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern IntPtr convertWith64(/* Converter* */ IntPtr conv, double value, ref double result, ref /* Error* */ IntPtr error);
	[DllImport(Dll_Name_Win32, EntryPoint="convertWith", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern IntPtr convertWith32(/* Converter* */ IntPtr conv, double value, ref double result, ref /* Error* */ IntPtr error);
    


	/// <summary>
	/// Takes a pointer from getConverterFor; after this call that pointer must not be passed to
	/// convertWith again.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="deleteConverter", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern IntPtr deleteConverter64(/* Converter* */ IntPtr conv);
	[DllImport(Dll_Name_Win32, EntryPoint="deleteConverter", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern IntPtr deleteConverter32(/* Converter* */ IntPtr conv);


	/// <summary>
	/// Releases a pointer from newStandardRegistry, after which no call may take it.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="deleteRegistry", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	static extern  /* void */ void deleteRegistry64(IntPtr r);
	[DllImport(Dll_Name_Win32, EntryPoint="deleteRegistry", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	static extern /* void */ void deleteRegistry32(IntPtr r);

	/// <summary>
	/// Returns nothing, so the only outcome is whether err is left non-zero; unit points to a
	/// CompositeUnit struct.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="handles", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void handles64(IntPtr r, IntPtr unit, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="handles", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern /* void */ void handles32(IntPtr r,  IntPtr /* CompositeUnit */ unit, ref IntPtr err);

	/// <summary>
	/// ref bool uses the default bool marshaling, a four-byte Win32 BOOL; the answer means
	/// something only when err stays zero.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="dimensionsMatch", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void dimensionsMatch64(IntPtr r, IntPtr from, IntPtr to, ref bool value, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="dimensionsMatch", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void dimensionsMatch32(IntPtr r, IntPtr from, IntPtr to, ref bool value, ref IntPtr err);

	/// <summary>
	/// result is filled in place by the native side; its arrays are native-built, so they are
	/// released with eraseCompositeUnitData rather than FreeHGlobal.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="toCanonical", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void toCanonical64(IntPtr r, IntPtr unit, ref CompositeUnit result, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="toCanonical", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void toCanonical32(IntPtr r, IntPtr unit, ref CompositeUnit result, ref IntPtr err);

	/// <summary>
	/// Same pattern as toCanonical, with a CompositeDimension result released through
	/// eraseCompositeDimensionData.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="toDimension", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void toDimension64(IntPtr r, IntPtr unit, ref CompositeDimension result, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="toDimension", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void toDimension32(IntPtr r, IntPtr unit, ref CompositeDimension result, ref IntPtr err);

	/// <summary>
	/// CharSet.Ansi makes the marshaler pass dim as a null-terminated ANSI copy that lives only for
	/// the duration of the call.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="definesDimension", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void definesDimension64(IntPtr r, string dim, ref bool value, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="definesDimension", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void definesDimension32(IntPtr r, string dim, ref bool value, ref IntPtr err);

	[DllImport(Dll_Name_x64, EntryPoint="isCompositeDimension", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void isCompositeDimension64(IntPtr r, string dim, ref bool value, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="isCompositeDimension", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void isCompositeDimension32(IntPtr r, string dim, ref bool value, ref IntPtr err);

	/// <summary>
	/// Looks up and applies the conversion in one call without returning a converter; repeated
	/// conversions between the same units can use getConverterFor instead.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="convert", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void convert64(IntPtr r, IntPtr from, IntPtr to, double value, ref double result, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="convert", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void convert32(IntPtr r, IntPtr from, IntPtr to, double value, ref double result, ref IntPtr err);

	/// <summary>
	/// json and dimToUnits go in as ANSI strings; result receives a native ANSI string that must be
	/// released with eraseString once copied.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="convertUnits", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void convertUnits64(string json, string dimToUnits, IntPtr r, ref IntPtr result, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="convertUnits", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void convertUnits32(string json, string dimToUnits, IntPtr r, ref IntPtr result, ref IntPtr err);

	/// <summary>
	/// Takes no registry; cu is filled with native-built arrays that are released with
	/// eraseCompositeUnitData.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="parseUnits", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void parseUnits64(string units, ref CompositeUnit cu, ref IntPtr err);
	[DllImport(Dll_Name_Win32, EntryPoint="parseUnits", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void parseUnits32(string units, ref CompositeUnit cu, ref IntPtr err);

	/// <summary>
	/// The three erase functions take a pointer to the struct, not the struct itself, so a caller
	/// holding a struct by value first copies it into an unmanaged block.
	/// </summary>
	[DllImport(Dll_Name_x64, EntryPoint="eraseCompositeUnitData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void eraseCompositeUnitData64(IntPtr unit);
	[DllImport(Dll_Name_Win32, EntryPoint="eraseCompositeUnitData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void eraseCompositeUnitData32(IntPtr unit);

	[DllImport(Dll_Name_x64, EntryPoint="eraseCompositeDimensionData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void eraseCompositeDimensionData64(IntPtr dim);
	[DllImport(Dll_Name_Win32, EntryPoint="eraseCompositeDimensionData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void eraseCompositeDimensionData32(IntPtr dim);

	[DllImport(Dll_Name_x64, EntryPoint="eraseString", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void eraseString64(IntPtr str);
	[DllImport(Dll_Name_Win32, EntryPoint="eraseString", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public  static extern void eraseString32(IntPtr str);

    /// <summary>
    /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one; any size other than 8 takes the
    /// Win32 branch. Every wrapper below repeats this test.
    /// </summary>
    public static IntPtr newStandardRegistry() {
			if (IntPtr.Size == 8) {
				return CMeasure.newStandardRegistry64();
			} else {
				return CMeasure.newStandardRegistry32();
			}
    }
    
    /// <summary>
    /// err is forwarded by reference so a message pointer written on the native side lands in the
    /// caller's variable.
    /// </summary>
    public static IntPtr getConverterFor(IntPtr r, IntPtr from, IntPtr to, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				return CMeasure.getConverterFor64(r, from, to, ref err);
			} else {
				return CMeasure.getConverterFor32(r, from, to, ref err);
			}
    }

    /// <summary>
    /// result and error are forwarded by reference so the native writes reach the caller.
    /// </summary>
    public static IntPtr convertWith(IntPtr conv, double value, ref double result, ref IntPtr error) {
			if (IntPtr.Size == 8) {
				return CMeasure.convertWith64(conv, value, ref result, ref error);
			} else {
				return CMeasure.convertWith32(conv, value, ref result, ref error);
			}
    }
    
    public static IntPtr deleteConverter(IntPtr conv) {
			if (IntPtr.Size == 8) {
				return CMeasure.deleteConverter64(conv);
			} else {
				return CMeasure.deleteConverter32(conv);
			}
    }
    
    
    
    public static void deleteRegistry(IntPtr r) {
			if (IntPtr.Size == 8) {
				CMeasure.deleteRegistry64(r);
			} else {
				CMeasure.deleteRegistry32(r);
			}
    }
    
    public static void handles(IntPtr r, IntPtr unit, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.handles64(r, unit, ref err);
			} else {
				CMeasure.handles32(r, unit, ref err);
			}
    }
    
    /// <summary>
    /// value is forwarded by reference, so the caller's bool receives the answer.
    /// </summary>
    public static void dimensionsMatch(IntPtr r, IntPtr from, IntPtr to, ref bool value, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.dimensionsMatch64(r, from, to, ref value, ref err);
			} else {
				CMeasure.dimensionsMatch32(r, from, to, ref value, ref err);
			}
    }

    public static void toCanonical(IntPtr r, IntPtr unit, ref CompositeUnit result, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.toCanonical64(r, unit, ref result, ref err);
			} else {
				CMeasure.toCanonical32(r, unit, ref result, ref err);
			}
    }

    public static void toDimension(IntPtr r, IntPtr unit, ref CompositeDimension result, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.toDimension64(r, unit, ref result, ref err);
			} else {
				CMeasure.toDimension32(r, unit, ref result, ref err);
			}
    }
    public static void definesDimension(IntPtr r, string dim, ref bool value, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.definesDimension64(r, dim, ref value, ref err);
			} else {
				CMeasure.definesDimension32(r, dim, ref value, ref err);
			}
    }

    public static void isCompositeDimension(IntPtr r, string dim, ref bool value, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.isCompositeDimension64(r, dim, ref value, ref err);
			} else {
				CMeasure.isCompositeDimension32(r, dim, ref value, ref err);
			}
    }
    
    public static void convert(IntPtr r, IntPtr from, IntPtr to, double value, ref double result, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.convert64(r, from, to, value, ref result, ref err);
			} else {
				CMeasure.convert32(r, from, to, value, ref result, ref err);
			}
    }
    
    /// <summary>
    /// On return result holds a native string pointer; the caller copies it and then calls
    /// eraseString.
    /// </summary>
    public static void convertUnits(string json, string dimToUnits, IntPtr r, ref IntPtr result, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.convertUnits64(json, dimToUnits, r, ref result, ref err);
			} else {
				CMeasure.convertUnits32(json, dimToUnits, r, ref result, ref err);
			}
    }
    
    public static void parseUnits(string units, ref CompositeUnit cu, ref IntPtr err) {
			if (IntPtr.Size == 8) {
				CMeasure.parseUnits64(units, ref cu, ref err);
			} else {
				CMeasure.parseUnits32(units, ref cu, ref err);
			}
    }


    /// <summary>
    /// Used only on structs whose arrays came from the native side; blocks built with AllocHGlobal
    /// are freed by Extensions.Clear instead.
    /// </summary>
    public static void eraseCompositeUnitData(IntPtr unit) {
			if (IntPtr.Size == 8) {
				CMeasure.eraseCompositeUnitData64(unit);
			} else {
				CMeasure.eraseCompositeUnitData32(unit);
			}
    }
    public static void eraseCompositeDimensionData(IntPtr dim) {
			if (IntPtr.Size == 8) {
				CMeasure.eraseCompositeDimensionData64(dim);
			} else {
				CMeasure.eraseCompositeDimensionData32(dim);
			}
    }

    public static void eraseString(IntPtr str) {
			if (IntPtr.Size == 8) {
				CMeasure.eraseString64(str);
			} else {
				CMeasure.eraseString32(str);
			}
    }
}
