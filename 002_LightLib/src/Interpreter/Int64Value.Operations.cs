/*
 * Converts and combines 64-bit integer stack values in the interpreter. Each conversion reads one
 * typed view of Source (short, ushort, int, uint, long or ulong), casts it, and wraps the result
 * in a new PrimitiveValue, Int64Value, FloatValue or PointerValue tagged with a ValueKind. The
 * conversions with a checked cast throw OverflowException when the value does not fit the target
 * type, while the others cast without a range check. Each binary operation first unwraps an
 * indirect operand with Normalize, rejects anything that is not 64-bit with
 * InvalidProgramException, and then computes on either the signed or the unsigned view.
 */
using System;

namespace Interpreter
{
	internal partial class ILMachine
	{
		private partial class Int64Value : ReferenceValue
		{
			public override PrimitiveValue AsInt32()
			{
				// Widening the short view to int cannot overflow, so the cast only sign-extends: a
				// ShortValue of -2 stays -2.
				return new PrimitiveValue(unchecked((int)Source.ShortValue), (ValueKind)3);
			}

			public override PrimitiveValue AsUInt32()
			{
				// The ushort view zero-extends into uint, so 65535 stays 65535.
				return new PrimitiveValue(unchecked((uint)Source.UShortValue), (ValueKind)4);
			}

			public override PrimitiveValue AsInt32Value()
			{
				// Unlike the checked narrowings below, this takes Source.IntValue as it stands,
				// with no range test against the full 64-bit value.
				return new PrimitiveValue(Source.IntValue, (ValueKind)5);
			}

			public override PrimitiveValue AsUInt64()
			{
				return new PrimitiveValue(Source.UIntValue, (ValueKind)6);
			}

			public override Int64Value AsLongNode()
			{
				return new Int64Value(Source.LongValue, (ValueKind)7);
			}

			public override Int64Value AsULongNode()
			{
				return new Int64Value(Source.ULongValue, (ValueKind)8);
			}

			/// <summary>
			/// The To* methods add no logic of their own; each forwards to the matching As*
			/// conversion, so both names give the same result.
			/// </summary>
			public override PrimitiveValue ToIntegerNode()
			{
				return AsInt32Direct();
			}

			public override PrimitiveValue ToInt32Node()
			{
				return AsInt32();
			}

			public override PrimitiveValue ToInt64Node()
			{
				// This routes to AsInt32Value and returns a PrimitiveValue built from
				// Source.IntValue rather than a 64-bit node.
				return AsInt32Value();
			}

			public override Int64Value ToLongNode()
			{
				return AsLongNode();
			}

			public override PrimitiveValue ToUIntegerNode()
			{
				return AsUInt32Direct();
			}

			public override PrimitiveValue ToUInt32Node()
			{
				return AsUInt32();
			}

			public override PrimitiveValue ToUInt64Node()
			{
				return AsUInt64();
			}

			public override Int64Value ToULongNode()
			{
				return AsULongNode();
			}

			public override PrimitiveValue SByteAsInt32()
			{
				// The checked cast throws OverflowException outside -128..127, so a LongValue of
				// 200 fails while -5 converts to -5.
				return new PrimitiveValue(checked((sbyte)Source.LongValue), (ValueKind)1);
			}

			public override PrimitiveValue SByteAsInt32Alt()
			{
				// This is the same narrowing applied to the unsigned view, so a ULongValue of 200
				// throws.
				return new PrimitiveValue(checked((sbyte)Source.ULongValue), (ValueKind)1);
			}

			public override PrimitiveValue ShortAsInt32()
			{
				return new PrimitiveValue(checked((short)Source.LongValue), (ValueKind)3);
			}

			public override PrimitiveValue ShortAsInt32Alt()
			{
				return new PrimitiveValue(checked((short)Source.ULongValue), (ValueKind)3);
			}

			public override PrimitiveValue LongAsInt32()
			{
				return new PrimitiveValue(checked((int)Source.LongValue), (ValueKind)5);
			}

			public override PrimitiveValue LongAsInt32Alt()
			{
				return new PrimitiveValue(checked((int)Source.ULongValue), (ValueKind)5);
			}

			public override Int64Value LongNodeCopy()
			{
				return new Int64Value(Source.LongValue, (ValueKind)7);
			}

			public override Int64Value LongValueNode()
			{
				// This throws when the unsigned view exceeds long.MaxValue, for example at 2^63.
				return new Int64Value(checked((long)Source.ULongValue), (ValueKind)7);
			}

			public override PrimitiveValue ByteAsInt32()
			{
				return new PrimitiveValue(checked((byte)Source.LongValue), (ValueKind)2);
			}

			public override PrimitiveValue ByteValueNode()
			{
				return new PrimitiveValue(checked((byte)Source.ULongValue), (ValueKind)2);
			}

			public override PrimitiveValue UShortAsInt32()
			{
				return new PrimitiveValue(checked((ushort)Source.LongValue), (ValueKind)4);
			}

			public override PrimitiveValue UShortValueNode()
			{
				return new PrimitiveValue(checked((ushort)Source.ULongValue), (ValueKind)4);
			}

			public override PrimitiveValue UIntValueNode()
			{
				return new PrimitiveValue(checked((uint)Source.LongValue), (ValueKind)6);
			}

			public override PrimitiveValue UIntValueCopy()
			{
				return new PrimitiveValue(checked((uint)Source.ULongValue), (ValueKind)6);
			}

			public override Int64Value ULongValueNode()
			{
				// Any negative LongValue, such as -1, makes this checked cast throw instead of
				// wrapping to a large unsigned number.
				return new Int64Value(checked((ulong)Source.LongValue), (ValueKind)8);
			}

			public override Int64Value ULongValueCopy()
			{
				return new Int64Value(Source.ULongValue, (ValueKind)8);
			}

			public override FloatValue SingleNode()
			{
				// A long above 2^24 can lose precision in float, so 16777217 becomes 16777216.
				return new FloatValue((float)Source.LongValue);
			}

			public override FloatValue DoubleNode()
			{
				return new FloatValue((double)Source.LongValue);
			}

			public override FloatValue DoubleValueNode()
			{
				// The unsigned view is used here, so large values convert as positive doubles
				// rather than negative ones.
				return new FloatValue((double)Source.ULongValue);
			}

			public override PointerValue AsInt64Value()
			{
				// The native integer size picks the width. With 8 bytes all 64 bits are kept;
				// otherwise the value goes through the 32-bit IntValue view.
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new PointerValue(ToLongNode().Source.LongValue);
				}
				// On the 32-bit path ToInt64Node does not range-check, so the pointer value comes
				// from Source.IntValue sign-extended to long.
				return new PointerValue((long)ToInt64Node().Payload.IntValue);
			}

			public override PointerValue AsUInt64Value()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new PointerValue(ToULongNode().Source.ULongValue);
				}
				return new PointerValue((ulong)ToUInt64Node().Payload.UIntValue);
			}

			public override PointerValue AsInt64Result()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new PointerValue(LongNodeCopy().Source.LongValue);
				}
				// LongAsInt32 is checked, so on a 4-byte platform a LongValue outside the int
				// range throws OverflowException instead of truncating.
				return new PointerValue((long)LongAsInt32().Payload.IntValue);
			}

			public override PointerValue AsUInt64Result()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new PointerValue(ULongValueNode().Source.ULongValue);
				}
				// UIntValueNode converts the signed view, so a negative LongValue throws here even
				// though the result is unsigned.
				return new PointerValue((ulong)UIntValueNode().Payload.UIntValue);
			}

			public override PointerValue AsInt64Number()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new PointerValue(LongValueNode().Source.LongValue);
				}
				return new PointerValue((long)LongAsInt32Alt().Payload.IntValue);
			}

			public override PointerValue AsUInt64Number()
			{
				if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
				{
					return new PointerValue(Source.ULongValue);
				}
				// The same unsigned narrowing is written inline, throwing when ULongValue is above
				// uint.MaxValue.
				return new PointerValue((ulong)checked((uint)Source.ULongValue));
			}

			public override StackValue Negate()
			{
				// There is no checked block here, so under default unchecked compilation negating
				// long.MinValue gives long.MinValue back.
				return new Int64Value(-Source.LongValue);
			}

			public override StackValue Add(StackValue a)
			{
				// Normalize runs before the type test so that an indirect operand is judged by the
				// value it holds.
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					// Both operands must be 64-bit; this operation does not widen mixed-width
					// operands.
					throw new InvalidProgramException();
				}
				// This addition wraps on overflow: long.MaxValue plus 1 gives long.MinValue.
				return new Int64Value(Source.LongValue + ((Int64Value)a).Source.LongValue);
			}

			public override StackValue CheckedAdd(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(checked(Source.LongValue + ((Int64Value)a).Source.LongValue));
			}

			public override StackValue CheckedAddUnsigned(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				// Both operands use the unsigned view, so the sum throws once it passes
				// ulong.MaxValue.
				return new Int64Value(checked(Source.ULongValue + ((Int64Value)a).Source.ULongValue));
			}

			public override StackValue Subtract(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(Source.LongValue - ((Int64Value)a).Source.LongValue);
			}

			public override StackValue CheckedSubtract(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(checked(Source.LongValue - ((Int64Value)a).Source.LongValue));
			}

			public override StackValue CheckedSubtractUnsigned(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				// Any result below zero on the unsigned view throws, so 3 minus 5 raises
				// OverflowException.
				return new Int64Value(checked(Source.ULongValue - ((Int64Value)a).Source.ULongValue));
			}

			public override StackValue Multiply(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(Source.LongValue * ((Int64Value)a).Source.LongValue);
			}

			public override StackValue CheckedMultiply(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(checked(Source.LongValue * ((Int64Value)a).Source.LongValue));
			}

			public override StackValue CheckedMultiplyUnsigned(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				// The unsigned checked product throws once it exceeds ulong.MaxValue, for example
				// 2^32 times 2^32.
				return new Int64Value(checked(Source.ULongValue * ((Int64Value)a).Source.ULongValue));
			}

			public override StackValue Divide(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				// A zero divisor throws DivideByZeroException from the integer division itself.
				return new Int64Value(Source.LongValue / ((Int64Value)a).Source.LongValue);
			}

			public override StackValue DivideUnsigned(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				// Both sides use the unsigned view, so an operand whose signed view is negative
				// divides as a large positive number.
				return new Int64Value(Source.ULongValue / ((Int64Value)a).Source.ULongValue);
			}

			public override StackValue Remainder(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				// Signed remainder takes the sign of the dividend: -7 % 3 gives -1.
				return new Int64Value(Source.LongValue % ((Int64Value)a).Source.LongValue);
			}

			public override StackValue RemainderUnsigned(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(Source.ULongValue % ((Int64Value)a).Source.ULongValue);
			}

			public override StackValue And(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(Source.LongValue & ((Int64Value)a).Source.LongValue);
			}

			public override StackValue Or(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(Source.LongValue | ((Int64Value)a).Source.LongValue);
			}

			public override StackValue OnesComplement()
			{
				return new Int64Value(~Source.LongValue);
			}

			public override StackValue Xor(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (!a.IsInt64())
				{
					throw new InvalidProgramException();
				}
				return new Int64Value(Source.LongValue ^ ((Int64Value)a).Source.LongValue);
			}

			public override StackValue ShiftLeft(StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				// The shift count can be 64-bit or 32-bit; other kinds fall through to
				// InvalidProgramException.
				if (a.IsInt64())
				{
					// Only the IntValue view of a 64-bit count is used, and C# masks a long shift
					// count to its low six bits, so shifting 1 by 65 gives 2.
					return new Int64Value(Source.LongValue << ((Int64Value)a).Source.IntValue);
				}
				if (a.IsInt32())
				{
					// A 32-bit count is read through AsInt32Value and its Payload.IntValue before
					// shifting.
					return new Int64Value(Source.LongValue << ((ReferenceValue)a).AsInt32Value().Payload.IntValue);
				}
				throw new InvalidProgramException();
			}
		}
	}
}
