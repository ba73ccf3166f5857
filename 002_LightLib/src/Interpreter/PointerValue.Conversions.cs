/*
 * Gives the interpreter's pointer-sized stack value its conversions and arithmetic. The wrapped
 * innerValue is read as an Int64Value when PlatformInfo reports an 8-byte pointer size and as a
 * PrimitiveValue otherwise, and each size-dependent branch below relies on that pairing. Narrow
 * and wide reads forward to innerValue, and the Alias methods forward to those reads. The To
 * methods and the arithmetic build a new PointerValue from the result instead of changing this
 * one. Each arithmetic method first normalizes an indirect operand, then accepts a primitive or a
 * pointer and throws InvalidProgramException for anything else.
 */
using System;

namespace Interpreter
{
	internal partial class ILMachine
	{
		private partial class PointerValue : ReferenceValue
		{
			/// <summary>
			/// Native int and native uint targets return this same instance, so no new value is
			/// made. Each other listed kind goes to one forwarding read. Any kind not listed,
			/// including the floating kinds, throws a plain Exception whose message is the name of
			/// ArithmeticErrorKind.InvalidConversion.
			/// </summary>
			public override StackValue ConvertTo(ValueKind a)
			{
				return a switch
				{
					ValueKind.NativeInt => this, 
					ValueKind.NativeUInt => this, 
					ValueKind.Char => AsInt32Value(), 
					ValueKind.Int8 => AsInt32Direct(), 
					ValueKind.UInt8 => AsUInt32Direct(), 
					ValueKind.Int16 => AsInt32Offset(), 
					ValueKind.UInt16 => AsUInt32Offset(), 
					ValueKind.Int32 => AsInt32Low(), 
					ValueKind.UInt32 => AsUInt32Low(), 
					ValueKind.Int64 => AsInt64Value(), 
					ValueKind.UInt64 => AsUInt64Value(), 
					ValueKind.Object => AsObject(), 
					_ => throw new Exception(ArithmeticErrorKind.InvalidConversion.ToString()), 
				};
			}

			/// <summary>
			/// The pointer size picks the field that is read: the 64-bit Int64 of an Int64Value, or
			/// the Int32 payload of a PrimitiveValue. The as-cast assumes innerValue already
			/// matches that size.
			/// </summary>
			internal nint GetNativePointer()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new IntPtr((innerValue as Int64Value).Source.Int64);
				}
				return new IntPtr((innerValue as PrimitiveValue).Payload.Int32);
			}

			internal override object? ConvertToType(Type? a)
			{
				// When the requested type passes both checks, it is replaced by the member value
				// that StateBox036 yields. The tests below then run on that replacement rather
				// than on the type that was passed in.
				if (SingletonHolder103.IsAssignable(a, null, SingletonHolder103.Instance2) && FbdFlagHelper.AreEqual(a, FbdFlagHelper.ByRefMarker))
				{
					a = StateBox036.GetMemberValue(a, StateBox036.Item3);
				}
				// A target that passes the check against nint gets an IntPtr read at the platform
				// width, just as GetNativePointer reads it.
				if (SingletonHolder103.IsAssignable(a, SingletonHolder022.GetTypeFromHandle(typeof(nint).TypeHandle, SingletonHolder022.Instance), SingletonHolder103.Instance1))
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new IntPtr((innerValue as Int64Value).Source.Int64);
					}
					return new IntPtr((innerValue as PrimitiveValue).Payload.Int32);
				}
				// The unsigned path reads UInt64 or UInt32 from the same storage. A 32-bit payload
				// of -1 therefore becomes a UIntPtr of 4294967295, not a negative value.
				if (SingletonHolder103.IsAssignable(a, SingletonHolder022.GetTypeFromHandle(typeof(nuint).TypeHandle, SingletonHolder022.Instance), SingletonHolder103.Instance1))
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new UIntPtr((innerValue as Int64Value).Source.UInt64);
					}
					return new UIntPtr((innerValue as PrimitiveValue).Payload.UInt32);
				}
				// A target that passes the first check with no type, or the check against object,
				// gets no type to follow. In that case the kind field decides whether the result
				// is signed or unsigned.
				if (SingletonHolder103.IsAssignable(a, null, SingletonHolder103.Instance1) || SingletonHolder103.IsAssignable(a, SingletonHolder022.GetTypeFromHandle(typeof(object).TypeHandle, SingletonHolder022.Instance), SingletonHolder103.Instance1))
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						// Only NativeInt gives IntPtr. Every other kind, NativeUInt included,
						// falls through to UIntPtr.
						if (kind == ValueKind.NativeInt)
						{
							return new IntPtr((innerValue as Int64Value).Source.Int64);
						}
						return new UIntPtr((innerValue as Int64Value).Source.UInt64);
					}
					if (kind == ValueKind.NativeInt)
					{
						return new IntPtr((innerValue as PrimitiveValue).Payload.Int32);
					}
					return new UIntPtr((innerValue as PrimitiveValue).Payload.UInt32);
				}
				// Any other target type is rejected outright, with no attempt at a numeric
				// conversion.
				throw new InvalidProgramException();
			}

			/// <summary>
			/// This method and the reads down to AsReferenceOther hold no logic of their own. They
			/// pass the request to innerValue, so the result depends entirely on how the wrapped
			/// value implements it.
			/// </summary>
			public override PrimitiveValue AsInt32Value()
			{
				return innerValue.AsInt32Value();
			}

			public override PrimitiveValue AsInt32Direct()
			{
				return innerValue.AsInt32Direct();
			}

			public override PrimitiveValue AsUInt32Direct()
			{
				return innerValue.AsUInt32Direct();
			}

			public override PrimitiveValue AsInt32Offset()
			{
				return innerValue.AsInt32Offset();
			}

			public override PrimitiveValue AsUInt32Offset()
			{
				return innerValue.AsUInt32Offset();
			}

			public override PrimitiveValue AsInt32Low()
			{
				return innerValue.AsInt32Low();
			}

			public override PrimitiveValue AsUInt32Low()
			{
				return innerValue.AsUInt32Low();
			}

			public override Int64Value AsInt64Value()
			{
				return innerValue.AsInt64Value();
			}

			public override Int64Value AsUInt64Value()
			{
				return innerValue.AsUInt64Value();
			}

			/// <summary>
			/// The Alias methods route back through this class's own As reads, which in turn reach
			/// innerValue. Overriding an As read therefore changes the matching Alias too.
			/// </summary>
			public override PrimitiveValue AliasInt32Direct()
			{
				return AsInt32Direct();
			}

			public override PrimitiveValue AliasInt32Offset()
			{
				return AsInt32Offset();
			}

			public override PrimitiveValue AliasInt32Low()
			{
				return AsInt32Low();
			}

			public override Int64Value AliasInt64Value()
			{
				return AsInt64Value();
			}

			public override PrimitiveValue AliasUInt32Direct()
			{
				return AsUInt32Direct();
			}

			public override PrimitiveValue AliasUInt32Offset()
			{
				return AsUInt32Offset();
			}

			public override PrimitiveValue AliasUInt32Low()
			{
				return AsUInt32Low();
			}

			public override Int64Value AliasUInt64Value()
			{
				return AsUInt64Value();
			}

			public override PrimitiveValue AsInt32Wide()
			{
				return innerValue.AsInt32Wide();
			}

			public override PrimitiveValue AsUInt32Wide()
			{
				return innerValue.AsUInt32Wide();
			}

			public override PrimitiveValue AsInt32Narrow()
			{
				return innerValue.AsInt32Narrow();
			}

			public override PrimitiveValue AsUInt32Narrow()
			{
				return innerValue.AsUInt32Narrow();
			}

			public override PrimitiveValue AsInt32Tail()
			{
				return innerValue.AsInt32Tail();
			}

			public override PrimitiveValue AsInt32Rest()
			{
				return innerValue.AsInt32Rest();
			}

			public override Int64Value AsInt64Wide()
			{
				return innerValue.AsInt64Wide();
			}

			public override Int64Value AsInt64Narrow()
			{
				return innerValue.AsInt64Narrow();
			}

			public override PrimitiveValue AsUInt32Middle()
			{
				return innerValue.AsUInt32Middle();
			}

			public override PrimitiveValue AsInt32Middle()
			{
				return innerValue.AsInt32Middle();
			}

			public override PrimitiveValue AsInt32Edge()
			{
				return innerValue.AsInt32Edge();
			}

			public override PrimitiveValue AsUInt32Edge()
			{
				return innerValue.AsUInt32Edge();
			}

			public override PrimitiveValue AsUInt32Final()
			{
				return innerValue.AsUInt32Final();
			}

			public override PrimitiveValue AsInt32Final()
			{
				return innerValue.AsInt32Final();
			}

			public override Int64Value AsUInt64Wide()
			{
				return innerValue.AsUInt64Wide();
			}

			public override Int64Value AsUInt64Narrow()
			{
				return innerValue.AsUInt64Narrow();
			}

			public override FloatValue AsFloatValue()
			{
				return innerValue.AsFloatValue();
			}

			public override FloatValue AsReferenceAlt()
			{
				return innerValue.AsReferenceAlt();
			}

			public override FloatValue AsReferenceOther()
			{
				return innerValue.AsReferenceOther();
			}

			/// <summary>
			/// On 8 bytes the 64-bit value is kept as it is. Otherwise the low Int32 is widened to
			/// long with its sign, so -1 stays -1.
			/// </summary>
			public override PointerValue ToNativeInt()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new PointerValue(AliasInt64Value().Source.Int64);
				}
				return new PointerValue((long)AliasInt32Low().Payload.Int32);
			}

			/// <summary>
			/// The 32-bit path widens UInt32 to ulong with zeros, so a payload of 0xFFFFFFFF
			/// becomes 4294967295.
			/// </summary>
			public override PointerValue ToNativeUInt()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new PointerValue(AliasUInt64Value().Source.UInt64);
				}
				return new PointerValue((ulong)AliasUInt32Low().Payload.UInt32);
			}

			/// <summary>
			/// This uses the same width split as ToNativeInt, but through the Wide and Tail reads
			/// instead of the Alias reads.
			/// </summary>
			public override PointerValue ToInt64Value()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new PointerValue(AsInt64Wide().Source.Int64);
				}
				return new PointerValue((long)AsInt32Tail().Payload.Int32);
			}

			/// <summary>
			/// The 32-bit path widens the unsigned value from AsUInt32Final to ulong without a
			/// sign.
			/// </summary>
			public override PointerValue ToUInt64Value()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new PointerValue(AsUInt64Wide().Source.UInt64);
				}
				return new PointerValue((ulong)AsUInt32Final().Payload.UInt32);
			}

			/// <summary>
			/// This pairs AsInt64Narrow with AsInt32Rest. The 32-bit result is widened to long with
			/// its sign.
			/// </summary>
			public override PointerValue ToInt64Wide()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new PointerValue(AsInt64Narrow().Source.Int64);
				}
				return new PointerValue((long)AsInt32Rest().Payload.Int32);
			}

			/// <summary>
			/// The 32-bit branch reads UInt32 from the result of AsInt32Final and widens it to
			/// ulong.
			/// </summary>
			public override PointerValue ToUInt64Wide()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new PointerValue(AsUInt64Narrow().Source.UInt64);
				}
				return new PointerValue((ulong)AsInt32Final().Payload.UInt32);
			}

			/// <summary>
			/// On the 32-bit path the negation is done on the Int32 and only then widened. The
			/// result is therefore always within the Int32 range.
			/// </summary>
			public override StackValue Negate()
			{
				if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
				{
					return new PointerValue(-(innerValue as Int64Value).Source.Int64);
				}
				return new PointerValue((long)(-(innerValue as PrimitiveValue).Payload.Int32));
			}

			/// <summary>
			/// The operand is normalized first, so that the IsPrimitive and IsPointer tests see the
			/// value itself.
			/// </summary>
			public override StackValue Add(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						// In 64-bit mode a primitive operand is first converted through
						// AsInt64Value, so both sides are 64 bits before they are added.
						return new PointerValue(AsInt64Value().Source.Int64 + (a as PrimitiveValue).AsInt64Value().Source.Int64);
					}
					// The sum is formed in int before it is widened. For example, 2147483647 + 1
					// wraps to -2147483648, and that is the long that is stored.
					return new PointerValue((long)(AsInt32Low().Payload.Int32 + (a as PrimitiveValue).Payload.Int32));
				}
				if (a.IsPointer())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue(AsInt64Value().Source.Int64 + (a as PointerValue).AsInt64Value().Source.Int64);
					}
					return new PointerValue((long)(AsInt32Low().Payload.Int32 + (a as PointerValue).AsInt32Low().Payload.Int32));
				}
				throw new InvalidProgramException();
			}

			/// <summary>
			/// Same flow as Add, but each sum is in a checked context, so overflow throws
			/// OverflowException rather than wrapping.
			/// </summary>
			public override StackValue AddChecked(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue(checked(AsInt64Value().Source.Int64 + (a as PrimitiveValue).AsInt64Value().Source.Int64));
					}
					// In 32-bit mode 2147483647 + 1 throws here, because the overflow test is done
					// at int width, before the sum is widened to long.
					return new PointerValue((long)checked(AsInt32Low().Payload.Int32 + (a as PrimitiveValue).Payload.Int32));
				}
				if (a.IsPointer())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue(checked(AsInt64Value().Source.Int64 + (a as PointerValue).AsInt64Value().Source.Int64));
					}
					return new PointerValue((long)checked(AsInt32Low().Payload.Int32 + (a as PointerValue).AsInt32Low().Payload.Int32));
				}
				throw new InvalidProgramException();
			}

			/// <summary>
			/// This is the unsigned checked add: both sides are read as UInt64 or UInt32, so a sum
			/// past the unsigned maximum throws OverflowException.
			/// </summary>
			public override StackValue AddUInt64Checked(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue(checked(AsInt64Value().Source.UInt64 + (a as PrimitiveValue).Payload.UInt32));
					}
					// The sum of two UInt32 values is checked at 32 bits. For example, 4294967295
					// + 1 throws instead of giving 4294967296.
					return new PointerValue((long)checked(AsInt32Low().Payload.UInt32 + (a as PrimitiveValue).Payload.UInt32));
				}
				if (a.IsPointer())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue(checked(AsInt64Value().Source.UInt64 + (a as PointerValue).AsInt64Value().Source.UInt64));
					}
					return new PointerValue((ulong)checked(AsInt32Low().Payload.UInt32 + (a as PointerValue).AsInt32Low().Payload.UInt32));
				}
				throw new InvalidProgramException();
			}

			/// <summary>
			/// This computes this minus the operand, with no overflow checks. The 32-bit branch
			/// subtracts at int width and then widens the result.
			/// </summary>
			public override StackValue Subtract2(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue(AsInt64Value().Source.Int64 - (a as PrimitiveValue).AsInt64Value().Source.Int64);
					}
					return new PointerValue((long)(AsInt32Low().Payload.Int32 - (a as PrimitiveValue).Payload.Int32));
				}
				if (a.IsPointer())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue(AsInt64Value().Source.Int64 - (a as PointerValue).AsInt64Value().Source.Int64);
					}
					return new PointerValue((long)(AsInt32Low().Payload.Int32 - (a as PointerValue).AsInt32Low().Payload.Int32));
				}
				throw new InvalidProgramException();
			}

			/// <summary>
			/// The operands are reversed compared with Subtract2: this computes the operand minus
			/// this. For example, with this at 8 and a primitive 20, the result is 12.
			/// </summary>
			public StackValue SubtractFrom2(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue((a as PrimitiveValue).AsInt64Value().Source.Int64 - AsInt64Value().Source.Int64);
					}
					return new PointerValue((long)((a as PrimitiveValue).Payload.Int32 - AsInt32Low().Payload.Int32));
				}
				if (a.IsPointer())
				{
					if (PlatformInfo.GetPointerSize(PlatformInfo.PointerSizeGetter) == 8)
					{
						return new PointerValue((a as PointerValue).AsInt64Value().Source.Int64 - AsInt64Value().Source.Int64);
					}
					return new PointerValue((long)((a as PointerValue).AsInt32Low().Payload.Int32 - AsInt32Low().Payload.Int32));
				}
				throw new InvalidProgramException();
			}
		}
	}
}
