/*
 * Turns dictionaries of unit or dimension name to integer power into unmanaged CompositeUnit
 * structs, passes them with a native registry handle to CMeasure, and turns native results back
 * into dictionaries or strings. Each call that takes units follows one pattern: build the arrays,
 * copy the struct into an AllocHGlobal block, call, throw if the error pointer is set, then free
 * the inputs with FreeHGlobal and, where the native side returns arrays, hand them to the matching
 * erase function. The frees sit in finally blocks so they run even when the call throws. Converter
 * keeps a native converter for repeated conversions between one fixed pair of units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;


namespace Evnolio.Measure {
	/// <summary>
	/// Wraps one native registry handle. The handle is released only by the finalizer, so its
	/// lifetime follows garbage collection, and every method below passes it to the native side.
	/// The finalizer is critical, so it runs after those of converters collected with it.
	/// </summary>
	public class Registry : CriticalFinalizerObject {

		/// <summary>
		/// Set once by the constructor and never reassigned; every instance method passes it as the
		/// registry argument.
		/// </summary>
		IntPtr handle;

		/// <summary>
		/// Holds one native converter for a fixed from/to pair, so apply can be called repeatedly
		/// without rebuilding the units.
		/// </summary>
		public class Converter {
			IntPtr conv;
			// The registry whose handle this converter borrows, kept reachable as long as it is.
			internal Registry registry;


			/// <summary>
			/// Each unit struct is built and copied into its own AllocHGlobal block inside nested
			/// try/finally, so a throw at any later step, including the native error check, still
			/// frees both; the blocks live only until getConverterFor returns.
			/// </summary>
			public Converter(IntPtr registryHandle,  Dictionary<string, int> from, Dictionary<string, int> to) {
				CompositeUnit cufrom = Utilities.makeCompositeUnit(from);
				IntPtr pfrom = Marshal.AllocHGlobal(Marshal.SizeOf(cufrom));

				try {
					Marshal.StructureToPtr(cufrom, pfrom, false);

					CompositeUnit cuto = Utilities.makeCompositeUnit(to);
					IntPtr pto = Marshal.AllocHGlobal(Marshal.SizeOf(cuto));

					try {
						Marshal.StructureToPtr(cuto, pto, false);

						IntPtr err = IntPtr.Zero;

					    conv = CMeasure.getConverterFor(registryHandle, pfrom, pto, ref err);
					    Utilities.throwOnError(err);
					} 
					finally {
						cuto.Clear();
						Marshal.FreeHGlobal(pto);
					}
				} 
				finally {
					cufrom.Clear();
					Marshal.FreeHGlobal(pfrom);
				}					
			}

			/// <summary>
			/// Runs when the converter becomes unreachable and hands the native converter back with
			/// deleteConverter.
			/// </summary>
			~Converter() {
				CMeasure.deleteConverter(conv);
			}			


			/// <summary>
			/// ret starts at 0.0 and is returned only when err stays zero; otherwise throwOnError
			/// raises the native message.
			/// </summary>
			public double apply(double value) {
					IntPtr err = IntPtr.Zero;
					double ret = 0.0;

					CMeasure.convertWith(conv, value, ref ret, ref err);
					Utilities.throwOnError(err);

					return ret;
			}
		}

		public Registry() {
			handle = CMeasure.newStandardRegistry();
		}

		~Registry() {
			CMeasure.deleteRegistry(handle);
		}

		/// <summary>
		/// Returns nothing: the call either returns normally or throws with the native error
		/// message.
		/// </summary>
		public void Handles(Dictionary<string, int> unit) {
			IntPtr err = IntPtr.Zero;

			var cu = Utilities.makeCompositeUnit(unit);
			IntPtr cuptr = Marshal.AllocHGlobal(Marshal.SizeOf(cu));

			try {
				Marshal.StructureToPtr(cu, cuptr, false);

				CMeasure.handles(handle,	cuptr, ref err);
				Utilities.throwOnError(err);	
			}
			finally {
				cu.Clear();
				Marshal.FreeHGlobal(cuptr);
			}
		}

		/// <summary>
		/// left and right are built in nested try/finally blocks so a failure while building right
		/// or in the native call still frees left; ret stays false unless the native call sets it.
		/// </summary>
		public bool DimensionsMatch(Dictionary<string, int> left, Dictionary<string, int> right) {
			bool ret = false;

			var cu = Utilities.makeCompositeUnit(left);
			IntPtr cuptr = Marshal.AllocHGlobal(Marshal.SizeOf(cu));

			try {
				Marshal.StructureToPtr(cu, cuptr, false);

				var cu2 = Utilities.makeCompositeUnit(right);
				IntPtr cuptr2 = Marshal.AllocHGlobal(Marshal.SizeOf(cu2));

				try {
					Marshal.StructureToPtr(cu2, cuptr2, false);

					IntPtr err = IntPtr.Zero;
				    CMeasure.dimensionsMatch(handle, cuptr, cuptr2, ref ret, ref err);
				    Utilities.throwOnError(err);
				}
				finally {
					cu2.Clear();
					Marshal.FreeHGlobal(cuptr2);
				}
			}
			finally {
				cu.Clear();	
				Marshal.FreeHGlobal(cuptr);	
			}

		    return ret;
		}

		public Dictionary<string, int> ToCanonical(Dictionary<string, int> unit) {
			Dictionary<string, int> ret;

			var cu = Utilities.makeCompositeUnit(unit);
			IntPtr cuptr = Marshal.AllocHGlobal(Marshal.SizeOf(cu));

			try {
				Marshal.StructureToPtr(cu, cuptr, false);
				
				// Zero-initialized so its fields are zero if the native call leaves them
				// untouched.
				CompositeUnit retU = new CompositeUnit();
				IntPtr err = IntPtr.Zero;
			    CMeasure.toCanonical(handle, cuptr, ref retU, ref err);

				// The try begins after the native call, so the native result is erased even when
				// throwOnError throws.
				try {			    
				    Utilities.throwOnError(err);

				    // toDictionary copies names and powers into managed objects before the finally
				    // erases the native arrays.
				    ret = retU.toDictionary();
				} 
				finally {
					// eraseCompositeUnitData wants a pointer, so the struct is copied into a
					// temporary block; FreeHGlobal then frees only that block, since the arrays it
					// points to are released by the erase call.
					IntPtr retuptr = Marshal.AllocHGlobal(Marshal.SizeOf(retU));

					try {
						Marshal.StructureToPtr(retU, retuptr, false);

						CMeasure.eraseCompositeUnitData(retuptr);
					}
					finally {
						Marshal.FreeHGlobal(retuptr);
					}
				}				
			}
			finally {
				cu.Clear();
				Marshal.FreeHGlobal(cuptr);
			}
		    
		    return ret;
		}

		public Dictionary<string, int> ToDimension(Dictionary<string, int> unit) {
			Dictionary<string, int> ret;

			var cu = Utilities.makeCompositeUnit(unit);
			IntPtr cuptr = Marshal.AllocHGlobal(Marshal.SizeOf(cu));


			try {
				Marshal.StructureToPtr(cu, cuptr, false);

				CompositeDimension retD = new CompositeDimension();
				IntPtr err = IntPtr.Zero;
			    CMeasure.toDimension(handle, cuptr, ref retD, ref err);

					try {			    
					    Utilities.throwOnError(err);
					    ret = retD.toDictionary();
					}
					finally {
						IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(retD));

						try {
							Marshal.StructureToPtr(retD, ptr, false);

						    CMeasure.eraseCompositeDimensionData(ptr);
						}
						finally {
							Marshal.FreeHGlobal(ptr);
						}
					}			
			}
			finally {
				cu.Clear();
				Marshal.FreeHGlobal(cuptr);
			}
		    
		    return ret;
		}

		public bool DefinesDimension(string dim) {
			bool ret = false;

			IntPtr err = IntPtr.Zero;
		    // dim is passed as an ANSI copy; the answer in ret is returned only if no error was
		    // reported.
		    CMeasure.definesDimension(handle, dim, ref ret, ref err);
		    Utilities.throwOnError(err);
		 	   
		    return ret;
		}

		public bool IsCompositeDimension(string dim) {
			bool ret = false;

			IntPtr err = IntPtr.Zero;
		    CMeasure.isCompositeDimension(handle, dim, ref ret, ref err);
		    Utilities.throwOnError(err);
		    
		    return ret;
		}

		public double Convert(Dictionary<string, int> from, Dictionary<string, int> to, double value) {
			double ret = 0.0;

			var cuf = Utilities.makeCompositeUnit(from);
			IntPtr cufptr = Marshal.AllocHGlobal(Marshal.SizeOf(cuf));

			try {
				Marshal.StructureToPtr(cuf, cufptr, false);

				var cut = Utilities.makeCompositeUnit(to);
				IntPtr cutptr = Marshal.AllocHGlobal(Marshal.SizeOf(cut));

				try {
					Marshal.StructureToPtr(cut, cutptr, false);

					IntPtr err = IntPtr.Zero;
				    CMeasure.convert(handle, cufptr, cutptr, value, ref ret, ref err);
				    Utilities.throwOnError(err);
				} 
				finally {
					cut.Clear();
					Marshal.FreeHGlobal(cutptr);
				}
			}
			finally {
				cuf.Clear();
				Marshal.FreeHGlobal(cufptr);
			}
		    
		    return ret;
		}

		/// <summary>
		/// ret is copied out of the native string before eraseString runs in finally, which also
		/// runs when throwOnError throws.
		/// </summary>
		public string ConvertUnits(string json, string dimToUnits) {
			IntPtr jsonStr = IntPtr.Zero;
			IntPtr err = IntPtr.Zero;
			var ret = "";

		    CMeasure.convertUnits(json, dimToUnits, handle, ref jsonStr, ref err);
		    
		    try {
			    Utilities.throwOnError(err);
			 
			    ret = Marshal.PtrToStringAnsi(jsonStr);
			} 
			finally {
				CMeasure.eraseString(jsonStr);
			}

		    return ret;
		}

		/// <summary>
		/// Static because parsing takes no registry handle; cu starts zeroed and is erased in
		/// finally, as in ToCanonical.
		/// </summary>
		public static Dictionary<string, int> parseUnits(string units) {
			Dictionary<string, int> ret;
			var cu = new CompositeUnit();
			
			try {
				IntPtr err = IntPtr.Zero;
				CMeasure.parseUnits(units, ref cu, ref err);
				Utilities.throwOnError(err);
				
				ret = cu.toDictionary();
			} 
			finally {
				IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(cu));
				
				try {
					Marshal.StructureToPtr(cu, ptr, false);

					CMeasure.eraseCompositeUnitData(ptr);
				}
				finally {
					Marshal.FreeHGlobal(ptr);
				}
			}		    
		    
		    return ret;
		}



		/// <summary>
		/// The returned Converter borrows this registry's handle, so it keeps the Registry that
		/// created it alive.
		/// </summary>
		public Converter GetConverterFor(Dictionary<string, int> from, Dictionary<string, int> to) {
			return new Converter(handle, from, to) { registry = this };
		}
	}

	static class Utilities {
		/// <summary>
		/// Any non-zero pointer is read as an ANSI message and thrown as a plain Exception; zero
		/// means success.
		/// </summary>
		public static void throwOnError(IntPtr err) {
			if (err != IntPtr.Zero) {
				throw new Exception(Marshal.PtrToStringAnsi(err));
			}
		}

		/// <summary>
		/// Dictionary Keys and Values enumerate in the same order, so index i of both arrays
		/// describes one entry: {"m": 1, "s": -2} yields units holding pointers to "m" and "s" and
		/// powers holding 1 and -2. lastAllocated counts strings already written, so the catch
		/// frees exactly those.
		/// </summary>
		public static Tuple<IntPtr, IntPtr> toUnmanagedArrays(Dictionary<string, int> data) {
			var keys = data.Keys.ToArray();
			var vals = data.Values.ToArray();

			var units = IntPtr.Zero;
			var powers = IntPtr.Zero;
			int lastAllocated = 0;

			try {
				units = Marshal.AllocHGlobal(keys.Length * Marshal.SizeOf(typeof(IntPtr)));
				var loc = units;

				for (; lastAllocated < keys.Length; lastAllocated++) {
					Marshal.WriteIntPtr(loc, Marshal.StringToHGlobalAnsi(keys[lastAllocated]));
					loc += Marshal.SizeOf(typeof(IntPtr));
				}

				powers = Marshal.AllocHGlobal(vals.Length * Marshal.SizeOf(typeof(int)));
				Marshal.Copy(vals, 0, powers, vals.Length);
			}
			catch (Exception e) {
				// units is still zero if its own allocation failed, and deleteNativeStringArray
				// and deleteNativeArray both skip zero pointers.
				deleteNativeStringArray(units, lastAllocated);
				deleteNativeArray(powers);
				throw e;
			}

			return Tuple.Create(units, powers);
		}

		public static CompositeUnit makeCompositeUnit(Dictionary<string, int> data) {
			CompositeUnit cu = new CompositeUnit();
			var ptrs = toUnmanagedArrays(data);

			try {
				cu.units = ptrs.Item1; 
				cu.powers = ptrs.Item2; 
				// size counts entries, e.g. 2 for {"m": 1, "s": -2}, which is the length of both
				// arrays.
				cu.size = new IntPtr(data.Count);
			}
			catch (Exception e) {
				cu.Clear();
				throw e;
			}
			
			return cu; 
		}

		public static CompositeDimension makeCompositeDimension(Dictionary<string, int> data) {
			CompositeDimension cu = new CompositeDimension();

			var ptrs = toUnmanagedArrays(data);

			try {
				cu.dimensions = ptrs.Item1;
				cu.powers = ptrs.Item2;
				cu.size = new IntPtr(data.Count);
			}
			catch (Exception e) {
				cu.Clear();
				throw e;
			}

			return cu; 
		}


		/// <summary>
		/// With a zero pointer the result is an array of size nulls, not an empty array.
		/// </summary>
		public static string[] nativeToStringArray(IntPtr strings, int size) {
			var ret = new string[size];

			if (strings != IntPtr.Zero) {
				var ptrs = new IntPtr[size];
				Marshal.Copy(strings, ptrs, 0, ptrs.Length);

				for (int i = 0; i < ptrs.Length; i++) {
					ret[i] = Marshal.PtrToStringAnsi(ptrs[i]);
				}
			}

			return ret;
		}

		public static int[] nativeToIntArray(IntPtr ints, int size) {
			var ret = new int[size];
			
			if (ints != IntPtr.Zero) {
				Marshal.Copy(ints, ret, 0, size);
			}

			return ret;
		}

		/// <summary>
		/// Zip stops at the shorter sequence, and ToDictionary throws ArgumentException on a
		/// duplicate key, so repeated names in native data raise an error.
		/// </summary>
		public static Dictionary<TKey, TValue> 	makeDictionary<TKey, TValue>(IEnumerable<TKey> keys, IEnumerable<TValue> values) {
			return keys.Zip(values, (k, v) => new {k, v}).ToDictionary(x => x.k, x => x.v);
		} 

		public static Dictionary<string, int> nativeStringIntArraysToDictionary(IntPtr strings, IntPtr ints, int size) {
			var units = nativeToStringArray(strings, size);
			var powers = nativeToIntArray(ints, size);

			return makeDictionary(units, powers);
		}

		/// <summary>
		/// Frees each string pointer, then the array itself; size must not exceed the number of
		/// entries actually written.
		/// </summary>
		public static void deleteNativeStringArray(IntPtr strings, int size) {
			if (strings != IntPtr.Zero) {
				var ptrs = new IntPtr[size];
				Marshal.Copy(strings, ptrs, 0, ptrs.Length);

				for (int i = 0; i < ptrs.Length; i++) {
					Marshal.FreeHGlobal(ptrs[i]);
				}

				Marshal.FreeHGlobal(strings);
			}
		}

		public static void deleteNativeArray(IntPtr arr) {
			if (arr != IntPtr.Zero) {
				Marshal.FreeHGlobal(arr);
			}
		}
	}

	static class Extensions {
		public static Dictionary<string, int> toDictionary(this CompositeUnit cu) {
			// ToInt32 throws OverflowException in a 64-bit process when size exceeds the int
			// range.
			return Utilities.nativeStringIntArraysToDictionary(cu.units, cu.powers, cu.size.ToInt32());
		}

		public static Dictionary<string, int> toDictionary(this CompositeDimension cu) {
			return Utilities.nativeStringIntArraysToDictionary(cu.dimensions, cu.powers, cu.size.ToInt32());
		}

		/// <summary>
		/// Only for structs built by makeCompositeUnit; the struct arrives as a copy but its
		/// pointers are shared, and its fields are not zeroed afterwards, so each struct is cleared
		/// once.
		/// </summary>
		public static void Clear(this CompositeUnit cu) {
			Utilities.deleteNativeStringArray(cu.units, cu.size.ToInt32());
			Utilities.deleteNativeArray(cu.powers);
		}

		public static void Clear(this CompositeDimension cu) {
			Utilities.deleteNativeStringArray(cu.dimensions, cu.size.ToInt32());
			Utilities.deleteNativeArray(cu.powers);
		}
	}
}
