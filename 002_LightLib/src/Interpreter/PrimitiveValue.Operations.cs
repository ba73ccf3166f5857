/*
 * Implements conversions and arithmetic for the interpreter's 32-bit primitive stack value.
 * Conversions read TQafLiNcyt as IntValue or UIntValue, cast it to the target width, and wrap the
 * result in a new PrimitiveValue, Int64Value, FloatValue or PointerValue tagged with a ValueKind.
 * Only the casts written as checked throw on values that do not fit. The native-int conversions
 * pick a 64-bit or 32-bit path from the size PlatformInfo reports for NativeIntType. Binary
 * operations normalize a reference operand, compute directly when the other operand is primitive,
 * hand off to the matching PointerValue method when it is a pointer, and throw
 * InvalidProgramException otherwise.
 */
using System;

namespace Interpreter
{
	internal partial class ILMachine
	{
		private partial class PrimitiveValue : ReferenceValue
		{
			/// <summary>
			/// Keeps the bits of IntValue as they are and retags them as Int32, with no range
			/// check.
			/// </summary>
			public override ILMachine.PrimitiveValue AsInt32Tail()
			{
				return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue, ILMachine.ValueKind.Int32);
			}

			/// <summary>
			/// The checked cast throws OverflowException when UIntValue exceeds int.MaxValue, for
			/// example 3000000000.
			/// </summary>
			public override ILMachine.PrimitiveValue AsInt32Rest()
			{
				return new ILMachine.PrimitiveValue(checked((int)this.TQafLiNcyt.UIntValue), ILMachine.ValueKind.Int32);
			}

			/// <summary>
			/// Sign-extends, so IntValue -1 becomes Int64 -1.
			/// </summary>
			public override ILMachine.Int64Value AsInt64Wide()
			{
				return new ILMachine.Int64Value((long)this.TQafLiNcyt.IntValue, ILMachine.ValueKind.Int64);
			}

			/// <summary>
			/// Zero-extends, so UIntValue 4294967295 stays 4294967295 rather than becoming -1.
			/// </summary>
			public override ILMachine.Int64Value AsInt64Narrow()
			{
				return new ILMachine.Int64Value((long)this.TQafLiNcyt.UIntValue, ILMachine.ValueKind.Int64);
			}

			/// <summary>
			/// The checked byte cast throws for IntValue outside 0..255, such as -1 or 300. A value
			/// that fits is stored as an int tagged Byte.
			/// </summary>
			public override ILMachine.PrimitiveValue AsUInt32Middle()
			{
				return new ILMachine.PrimitiveValue((int)checked((byte)this.TQafLiNcyt.IntValue), ILMachine.ValueKind.Byte);
			}

			/// <summary>
			/// Applies the same 0..255 check as the byte conversion above, but to UIntValue.
			/// </summary>
			public override ILMachine.PrimitiveValue AsInt32Middle()
			{
				return new ILMachine.PrimitiveValue((int)checked((byte)this.TQafLiNcyt.UIntValue), ILMachine.ValueKind.Byte);
			}

			/// <summary>
			/// The checked ushort cast accepts IntValue 0..65535 only, so 70000 or -1 throws
			/// OverflowException.
			/// </summary>
			public override ILMachine.PrimitiveValue AsInt32Edge()
			{
				return new ILMachine.PrimitiveValue((int)checked((ushort)this.TQafLiNcyt.IntValue), ILMachine.ValueKind.UInt16);
			}

			/// <summary>
			/// Applies the same 0..65535 check as the ushort conversion above, but to UIntValue.
			/// </summary>
			public override ILMachine.PrimitiveValue AsUInt32Edge()
			{
				return new ILMachine.PrimitiveValue((int)checked((ushort)this.TQafLiNcyt.UIntValue), ILMachine.ValueKind.UInt16);
			}

			/// <summary>
			/// The checked uint cast throws for any negative IntValue, for example -1.
			/// </summary>
			public override ILMachine.PrimitiveValue AsUInt32Final()
			{
				return new ILMachine.PrimitiveValue(checked((uint)this.TQafLiNcyt.IntValue), ILMachine.ValueKind.UInt32);
			}

			/// <summary>
			/// Passes UIntValue through unchanged with no check, tagged UInt32.
			/// </summary>
			public override ILMachine.PrimitiveValue AsInt32Final()
			{
				return new ILMachine.PrimitiveValue(this.TQafLiNcyt.UIntValue, ILMachine.ValueKind.UInt32);
			}

			/// <summary>
			/// The checked ulong cast throws for a negative IntValue; non-negative values widen
			/// unchanged.
			/// </summary>
			public override ILMachine.Int64Value AsUInt64Wide()
			{
				return new ILMachine.Int64Value(checked((ulong)this.TQafLiNcyt.IntValue), ILMachine.ValueKind.UInt64);
			}

			/// <summary>
			/// Widening a uint to ulong cannot fail, so no check is needed here.
			/// </summary>
			public override ILMachine.Int64Value AsUInt64Narrow()
			{
				return new ILMachine.Int64Value((ulong)this.TQafLiNcyt.UIntValue, ILMachine.ValueKind.UInt64);
			}

			/// <summary>
			/// A float holds 24 significant bits, so large IntValue values round; for example,
			/// 16777217 becomes 16777216.
			/// </summary>
			public override ILMachine.FloatValue AsFloat()
			{
				return new ILMachine.FloatValue((float)this.TQafLiNcyt.IntValue);
			}

			/// <summary>
			/// Every int value converts to double exactly.
			/// </summary>
			public override ILMachine.FloatValue AsReferenceAlt()
			{
				return new ILMachine.FloatValue((double)this.TQafLiNcyt.IntValue);
			}

			/// <summary>
			/// Reads the unsigned view, so UIntValue 4294967295 yields 4294967295.0 rather than
			/// -1.0.
			/// </summary>
			public override ILMachine.FloatValue AsReferenceOther()
			{
				return new ILMachine.FloatValue((double)this.TQafLiNcyt.UIntValue);
			}

			/// <summary>
			/// Branches on the native int size. When it is 8 bytes the 64-bit path is taken; for
			/// any other size the value goes through the 32-bit path and is widened to long.
			/// </summary>
			public override ILMachine.PointerValue ToNativeInt()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new ILMachine.PointerValue(this.AliasInt64Value().Source.LongValue);
				}
				return new ILMachine.PointerValue((long)this.AliasInt32Low().TQafLiNcyt.IntValue);
			}

			/// <summary>
			/// Uses the same size test as ToNativeInt; on the 32-bit path the result is widened to
			/// ulong.
			/// </summary>
			public override ILMachine.PointerValue ToNativeUInt()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new ILMachine.PointerValue(this.AliasUInt64Value().Source.ULongValue);
				}
				return new ILMachine.PointerValue((ulong)this.AliasUInt32Low().TQafLiNcyt.UIntValue);
			}

			/// <summary>
			/// Uses sign-extending AsInt64Wide on 8-byte platforms and AsInt32Tail otherwise, so
			/// IntValue -1 gives pointer value -1 on either path.
			/// </summary>
			public override ILMachine.PointerValue ToInt64Value()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new ILMachine.PointerValue(this.AsInt64Wide().Source.LongValue);
				}
				return new ILMachine.PointerValue((long)this.AsInt32Tail().TQafLiNcyt.IntValue);
			}

			/// <summary>
			/// Both paths use checked conversions: AsUInt64Wide and AsUInt32Final each throw
			/// OverflowException for a negative IntValue.
			/// </summary>
			public override ILMachine.PointerValue ToUInt64Value()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new ILMachine.PointerValue(this.AsUInt64Wide().Source.ULongValue);
				}
				return new ILMachine.PointerValue((ulong)this.AsUInt32Final().TQafLiNcyt.UIntValue);
			}

			/// <summary>
			/// On 8-byte platforms UIntValue is zero-extended. On other platforms AsInt32Rest
			/// throws when UIntValue exceeds int.MaxValue, so 3000000000 fails only there.
			/// </summary>
			public override ILMachine.PointerValue ToInt64Wide()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new ILMachine.PointerValue(this.AsInt64Narrow().Source.LongValue);
				}
				return new ILMachine.PointerValue((long)this.AsInt32Rest().TQafLiNcyt.IntValue);
			}

			/// <summary>
			/// Neither AsUInt64Narrow nor AsInt32Final uses a checked cast, so no UIntValue makes
			/// this method throw from a cast.
			/// </summary>
			public override ILMachine.PointerValue ToUInt64Wide()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new ILMachine.PointerValue(this.AsUInt64Narrow().Source.ULongValue);
				}
				return new ILMachine.PointerValue((ulong)this.AsInt32Final().TQafLiNcyt.UIntValue);
			}

			/// <summary>
			/// The listed kinds negate IntValue directly; outside a checked context, negating
			/// int.MinValue yields int.MinValue. Every other kind widens UIntValue to long, negates
			/// it and truncates to int. For example, 5 gives -5, and 4294967295 gives -4294967295,
			/// whose low 32 bits are 1.
			/// </summary>
			public override ILMachine.StackValue Negate()
			{
				switch (this.Kind)
				{
				case ILMachine.ValueKind.SByte:
				case ILMachine.ValueKind.Int16:
				case ILMachine.ValueKind.Int32:
				case ILMachine.ValueKind.IntPtr:
				case ILMachine.ValueKind.Boolean:
					return new ILMachine.PrimitiveValue(-this.TQafLiNcyt.IntValue);
				}
				return new ILMachine.PrimitiveValue((int)(-(long)this.TQafLiNcyt.UIntValue));
			}

			/// <summary>
			/// Every binary operation below follows this shape, passing this primitive as the
			/// argument when it delegates to PointerValue. Here the addition is unchecked, so
			/// outside a checked context int.MaxValue + 1 wraps to int.MinValue.
			/// </summary>
			public override ILMachine.StackValue Add(ILMachine.StackValue a)
			{
				// Normalization runs before the type tests, so the tests examine its result
				// instead of the reference.
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue + ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				// Mixing a primitive with a pointer is left to PointerValue, which receives this
				// value as its argument.
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).Add(this);
				}
				// Reached when a is neither primitive nor pointer after normalization.
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// The checked addition throws OverflowException for int.MaxValue + 1 instead of
			/// wrapping.
			/// </summary>
			public override ILMachine.StackValue AddChecked(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(checked(this.TQafLiNcyt.IntValue + ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue));
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).AddChecked(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Adds the unsigned views with a check, so 4294967295 + 1 throws OverflowException.
			/// </summary>
			public override ILMachine.StackValue AddUInt64Checked(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(checked(this.TQafLiNcyt.UIntValue + ((ILMachine.PrimitiveValue)a).TQafLiNcyt.UIntValue));
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).AddUInt64Checked(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Unchecked signed subtraction: outside a checked context, int.MinValue - 1 wraps to
			/// int.MaxValue.
			/// </summary>
			public override ILMachine.StackValue Subtract2(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue - ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).SubtractFrom2(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Checked signed subtraction: int.MinValue - 1 throws OverflowException.
			/// </summary>
			public override ILMachine.StackValue Subtract(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(checked(this.TQafLiNcyt.IntValue - ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue));
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).SubtractFrom(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Checked unsigned subtraction: 0 - 1 throws rather than wrapping to 4294967295.
			/// </summary>
			public override ILMachine.StackValue SubtractUnsigned(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(checked(this.TQafLiNcyt.UIntValue - ((ILMachine.PrimitiveValue)a).TQafLiNcyt.UIntValue));
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).SubtractFromUnsigned(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// The unchecked product keeps only the low 32 bits, so 65536 * 65536 gives 0.
			/// </summary>
			public override ILMachine.StackValue Multiply(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue * ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).Multiply(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// The checked product throws for 65536 * 65536.
			/// </summary>
			public override ILMachine.StackValue MultiplyChecked(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(checked(this.TQafLiNcyt.IntValue * ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue));
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).MultiplyChecked(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// The checked unsigned product throws for 65536 * 65536, while 65535 * 65537 =
			/// 4294967295 just fits.
			/// </summary>
			public override ILMachine.StackValue MultiplyUnsigned(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(checked(this.TQafLiNcyt.UIntValue * ((ILMachine.PrimitiveValue)a).TQafLiNcyt.UIntValue));
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).MultiplyUnsigned(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Integer division truncates toward zero, so -7 / 2 gives -3. A zero divisor throws
			/// DivideByZeroException, and int.MinValue / -1 throws OverflowException.
			/// </summary>
			public override ILMachine.StackValue Divide(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue / ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).DivideFrom(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Divides the unsigned views, so 4294967295 / 2 gives 2147483647, where the signed
			/// view would give 0. A zero divisor throws.
			/// </summary>
			public override ILMachine.StackValue DivideUnsigned(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.UIntValue / ((ILMachine.PrimitiveValue)a).TQafLiNcyt.UIntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).DivideFromUnsigned(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// The remainder takes the sign of the dividend, so -7 % 2 gives -1. A zero divisor
			/// throws DivideByZeroException.
			/// </summary>
			public override ILMachine.StackValue Modulo(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue % ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).ModuloFrom(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Takes the unsigned remainder, so 4294967295 % 10 gives 5. A zero divisor throws.
			/// </summary>
			public override ILMachine.StackValue Modulo2(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.UIntValue % ((ILMachine.PrimitiveValue)a).TQafLiNcyt.UIntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).ModuloFromOther(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// The bitwise operations use the signed view; And, Or and Xor produce the same 32 bits
			/// whichever view is read.
			/// </summary>
			public override ILMachine.StackValue BitwiseAnd(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue & ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).BitwiseAnd(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			public override ILMachine.StackValue BitwiseOr(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue | ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).BitwiseOr(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Flips all 32 bits, so 0 becomes -1.
			/// </summary>
			public override ILMachine.StackValue OnesComplement()
			{
				return new ILMachine.PrimitiveValue(~this.TQafLiNcyt.IntValue);
			}

			public override ILMachine.StackValue BitwiseXor(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue ^ ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).BitwiseXor(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// C# masks an int shift count to its low five bits, so a count of 33 shifts by 1 and 1
			/// &lt;&lt; 33 gives 2.
			/// </summary>
			public override ILMachine.StackValue ShiftLeft(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue << ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).ShiftLeftBy(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Shifts the signed view, so the sign bit is copied in from the left: -8 &gt;&gt; 1
			/// gives -4. The count is masked to five bits.
			/// </summary>
			public override ILMachine.StackValue ShiftRightUnsigned(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.IntValue >> ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).ShiftRightHighBitsBy(this);
				}
				throw new ILMachine.InvalidProgramException();
			}

			/// <summary>
			/// Shifts the unsigned view, so zeros fill from the left: 4294967288 &gt;&gt; 1 gives
			/// 2147483644. The count is read from the operand's IntValue and masked to five bits.
			/// </summary>
			public override ILMachine.StackValue ShiftRightSigned(ILMachine.StackValue a)
			{
				if (a.IsReference())
				{
					a = a.Normalize();
				}
				if (a.IsPrimitive())
				{
					return new ILMachine.PrimitiveValue(this.TQafLiNcyt.UIntValue >> ((ILMachine.PrimitiveValue)a).TQafLiNcyt.IntValue);
				}
				if (a.IsPointer())
				{
					return ((ILMachine.PointerValue)a).ShiftRightLowBitsBy(this);
				}
				throw new ILMachine.InvalidProgramException();
			}
		}
	}
}
