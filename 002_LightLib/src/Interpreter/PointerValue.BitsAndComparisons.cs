/*
 * Implements the pointer-sized integer value's remainder, bitwise, shift, equality and ordering
 * operations against another stack value. Each binary operation first replaces an indirect operand
 * with its normalized form, then branches on whether the operand is an Int32 or a pointer, and
 * within that on the pointer size reported by PlatformInfo. A size of 8 selects the 64-bit views
 * (AsInt64Value().Source); any other size selects the 32-bit views (AsInt32Value().Payload).
 * Results come back as new PointerValue instances, and an operand of any other kind raises
 * InvalidProgramException. ModuloFromOther and the three ...By methods reverse the roles, taking
 * the argument as the left operand and this value as the right.
 */
using System;

namespace Interpreter
{
	internal partial class ILMachine
	{
		private partial class PointerValue : ILMachine.ReferenceValue
		{
			/// <summary>
			/// Computes this % a on signed views, so the sign of the result follows this value, for
			/// example -7 % 3 gives -1. On the 64-bit path an Int32 operand is widened through
			/// AsInt64Value before the division. A zero divisor makes C# integer remainder throw
			/// DivideByZeroException.
			/// </summary>
			public override ILMachine.StackValue Modulo2(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					// The pointer size is queried on every call, not cached, so each branch
					// follows whatever PlatformInfo reports at that moment.
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						return new ILMachine.PointerValue(this.AsInt64Value().Source.SignedBits64 % ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.SignedBits64);
					}
					// The 32-bit remainder is computed first and then widened to long, so a
					// negative result keeps its sign, for example -1 stays -1.
					return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.SignedBits32 % ((ILMachine.PrimitiveValue)a).Payload.SignedBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							return new ILMachine.PointerValue(this.AsInt64Value().Source.SignedBits64 % ((ILMachine.PointerValue)a).AsInt64Value().Source.SignedBits64);
						}
						return new ILMachine.PointerValue((ulong)(this.AsInt32Value().Payload.SignedBits32 % ((ILMachine.PointerValue)a).AsInt32Value().Payload.SignedBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Computes a % this, the reverse of Modulo2, with the same operand dispatch and width
			/// selection; for a equal to 7 and this equal to 3 the result is 1.
			/// </summary>
			public ILMachine.StackValue ModuloFromOther(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						// The Int32 operand is widened to 64 bits before it becomes the dividend.
						return new ILMachine.PointerValue(((ILMachine.PrimitiveValue)a).AsInt64Value().Source.SignedBits64 % this.AsInt64Value().Source.SignedBits64);
					}
					return new ILMachine.PointerValue((long)(((ILMachine.PrimitiveValue)a).Payload.SignedBits32 % this.AsInt32Value().Payload.SignedBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							return new ILMachine.PointerValue(((ILMachine.PointerValue)a).AsInt64Value().Source.SignedBits64 % this.AsInt64Value().Source.SignedBits64);
						}
						return new ILMachine.PointerValue((ulong)(((ILMachine.PointerValue)a).AsInt32Value().Payload.SignedBits32 % this.AsInt32Value().Payload.SignedBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Combines the raw bit views, so no sign interpretation is involved; for example 12
			/// &amp; 10 gives 8. On the 64-bit path an Int32 operand goes through AsInt64Value so
			/// that both sides have the same width.
			/// </summary>
			public override ILMachine.StackValue BitwiseAnd(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 & ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.RawBits64);
					}
					// The 32-bit AND is done first and only its result is widened to long.
					return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 & ((ILMachine.PrimitiveValue)a).Payload.RawBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 & ((ILMachine.PointerValue)a).AsInt64Value().Source.RawBits64);
						}
						return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 & ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Same dispatch as BitwiseAnd but with OR; for example 12 | 10 gives 14.
			/// </summary>
			public override ILMachine.StackValue BitwiseOr(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 | ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.RawBits64);
					}
					return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 | ((ILMachine.PrimitiveValue)a).Payload.RawBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 | ((ILMachine.PointerValue)a).AsInt64Value().Source.RawBits64);
						}
						return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 | ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Takes no operand and flips every bit of this value at the current pointer width; on
			/// the 64-bit path 0 becomes the value with all 64 bits set.
			/// </summary>
			public override ILMachine.StackValue OnesComplement()
			{
				bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
				if (flag)
				{
					return new ILMachine.PointerValue(~this.AsInt64Value().Source.RawBits64);
				}
				// The 32-bit value is complemented before it is widened, like the other 32-bit
				// paths; -1 becomes 0.
				return new ILMachine.PointerValue((long)(~this.AsInt32Value().Payload.RawBits32));
			}

			/// <summary>
			/// Same dispatch as BitwiseAnd but with XOR; for example 12 ^ 10 gives 6, and XOR of a
			/// value with itself gives 0.
			/// </summary>
			public override ILMachine.StackValue BitwiseXor(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 ^ ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.RawBits64);
					}
					return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 ^ ((ILMachine.PrimitiveValue)a).Payload.RawBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 ^ ((ILMachine.PointerValue)a).AsInt64Value().Source.RawBits64);
						}
						return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 ^ ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Shifts this value left. With an Int32 operand the count is always the operand's
			/// 32-bit raw bits, even on the 64-bit path. C# masks a shift count to the width of the
			/// left operand, so with a 32-bit left operand a count of 33 acts as 1 and 1 &lt;&lt;
			/// 33 gives 2.
			/// </summary>
			public override ILMachine.StackValue ShiftLeft(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 << ((ILMachine.PrimitiveValue)a).Payload.RawBits32);
					}
					return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 << ((ILMachine.PrimitiveValue)a).Payload.RawBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							// With a pointer operand on the 64-bit path, the count is read from
							// ShiftBits of the operand's 64-bit view, not from its raw bits.
							return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 << ((ILMachine.PointerValue)a).AsInt64Value().Source.ShiftBits);
						}
						// On the 32-bit path a pointer operand supplies its count from its own
						// 32-bit raw view.
						return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 << ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Shifts the raw bit view right, while ShiftRightSigned shifts the signed view.
			/// Whether C# fills with zeros or copies the top bit follows the type of those views.
			/// The count sources match ShiftLeft for each operand kind and width.
			/// </summary>
			public override ILMachine.StackValue ShiftRightUnsigned(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 >> ((ILMachine.PrimitiveValue)a).Payload.RawBits32);
					}
					return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 >> ((ILMachine.PrimitiveValue)a).Payload.RawBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							return new ILMachine.PointerValue(this.AsInt64Value().Source.RawBits64 >> ((ILMachine.PointerValue)a).AsInt64Value().Source.ShiftBits);
						}
						return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.RawBits32 >> ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Shifts the signed view right, so a negative value stays negative, for example -8
			/// &gt;&gt; 1 gives -4. Counts are taken as in ShiftLeft.
			/// </summary>
			public override ILMachine.StackValue ShiftRightSigned(ILMachine.StackValue a)
			{
				if (a.IsIndirect())
				{
					a = a.Normalize();
				}
				if (a.IsInt32())
				{
					bool flag = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag)
					{
						return new ILMachine.PointerValue(this.AsInt64Value().Source.SignedBits64 >> ((ILMachine.PrimitiveValue)a).Payload.RawBits32);
					}
					// The signed 32-bit shift result is widened to long, which preserves its sign.
					return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.SignedBits32 >> ((ILMachine.PrimitiveValue)a).Payload.RawBits32));
				}
				else
				{
					if (a.IsPointer())
					{
						bool flag2 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag2)
						{
							return new ILMachine.PointerValue(this.AsInt64Value().Source.SignedBits64 >> ((ILMachine.PointerValue)a).AsInt64Value().Source.ShiftBits);
						}
						return new ILMachine.PointerValue((long)(this.AsInt32Value().Payload.SignedBits32 >> ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32));
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
			}

			/// <summary>
			/// Computes a &gt;&gt; this. It shifts the argument's signed 32-bit view by this
			/// value's 32-bit raw bits and widens the result to long; for a equal to -16 and this
			/// equal to 2 the result is -4. No pointer-size check is made here.
			/// </summary>
			public ILMachine.StackValue ShiftRightLowBitsBy(ILMachine.PrimitiveValue a)
			{
				return new ILMachine.PointerValue((long)(a.Payload.SignedBits32 >> this.AsInt32Value().Payload.RawBits32));
			}

			/// <summary>
			/// Computes a &gt;&gt; this on the argument's raw 32 bits, with the count taken from
			/// ShiftBits of this value's 64-bit view.
			/// </summary>
			public ILMachine.StackValue ShiftRightHighBitsBy(ILMachine.PrimitiveValue a)
			{
				return new ILMachine.PointerValue((long)(a.Payload.RawBits32 >> this.AsInt64Value().Source.ShiftBits));
			}

			/// <summary>
			/// Computes a &lt;&lt; this on the argument's raw 32 bits, with the count from
			/// ShiftBits of this value's 64-bit view. The shift happens at 32-bit width before
			/// widening, so bits moved past bit 31 are lost.
			/// </summary>
			public ILMachine.StackValue ShiftLeftBy(ILMachine.PrimitiveValue a)
			{
				return new ILMachine.PointerValue((long)(a.Payload.RawBits32 << this.AsInt64Value().Source.ShiftBits));
			}

			/// <summary>
			/// Text is produced by passing innerValue to TextFormatter together with its Formatter.
			/// </summary>
			public override string ToString()
			{
				return TextFormatter.Invoke(this.innerValue, TextFormatter.Formatter);
			}

			/// <summary>
			/// A pointer is already a direct value, so the methods that normalize their operand get
			/// it back unchanged.
			/// </summary>
			internal override ILMachine.StackValue Normalize()
			{
				return this;
			}

			/// <summary>
			/// Reporting true lets a pointer pass the IsSimple check that IsEqualTo and
			/// IsNotEqualTo apply to a normalized operand.
			/// </summary>
			internal override bool IsSimple()
			{
				return true;
			}

			/// <summary>
			/// An object reference never equals a pointer, so the result is false. An indirect
			/// operand is handed its own IFieldStore comparison with this as the argument. Any
			/// other operand is normalized and compared only when simple: an Int32 at the current
			/// pointer width, a pointer on the 64-bit views. Every other kind gives false.
			/// </summary>
			internal override bool IsEqualTo(ILMachine.StackValue a)
			{
				bool flag = a.IsObjectReference();
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					bool flag2 = a.IsIndirect();
					if (flag2)
					{
						result = ((ILMachine.IFieldStore)a).IsEqualTo(this);
					}
					else
					{
						ILMachine.StackValue normalized = a.Normalize();
						bool flag3 = normalized.IsSimple();
						if (flag3)
						{
							bool flag4 = normalized.IsInt32();
							if (flag4)
							{
								bool flag5 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
								if (flag5)
								{
									// On the 64-bit path the Int32 operand is widened through
									// AsInt64Value so that both sides are compared at 64 bits.
									result = (this.AsInt64Value().Source.RawBits64 == ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.RawBits64);
								}
								else
								{
									result = (this.AsInt32Value().Payload.RawBits32 == ((ILMachine.PrimitiveValue)a).Payload.RawBits32);
								}
							}
							else
							{
								bool flag6 = normalized.IsPointer();
								if (flag6)
								{
									// The result of this call is not used; the comparison that
									// follows uses the 64-bit views whatever the pointer size.
									PlatformInfo.Invoke(PlatformInfo.PointerSize);
									result = (this.AsInt64Value().Source.RawBits64 == ((ILMachine.PointerValue)a).AsInt64Value().Source.RawBits64);
								}
								else
								{
									result = false;
								}
							}
						}
						else
						{
							result = false;
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Follows the same dispatch as IsEqualTo but compares signed views with !=. For an
			/// object reference, a non-simple operand or an unrecognised kind it also returns
			/// false, so in those cases IsEqualTo and IsNotEqualTo both return false.
			/// </summary>
			internal override bool IsNotEqualTo(ILMachine.StackValue a)
			{
				bool flag = a.IsObjectReference();
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					bool flag2 = a.IsIndirect();
					if (flag2)
					{
						result = ((ILMachine.IFieldStore)a).IsNotEqualTo(this);
					}
					else
					{
						ILMachine.StackValue normalized = a.Normalize();
						bool flag3 = normalized.IsSimple();
						if (flag3)
						{
							bool flag4 = normalized.IsInt32();
							if (flag4)
							{
								bool flag5 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
								if (flag5)
								{
									result = (this.AsInt64Value().Source.SignedBits64 != ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.SignedBits64);
								}
								else
								{
									result = (this.AsInt32Value().Payload.SignedBits32 != ((ILMachine.PrimitiveValue)a).Payload.SignedBits32);
								}
							}
							else
							{
								bool flag6 = normalized.IsPointer();
								if (flag6)
								{
									PlatformInfo.Invoke(PlatformInfo.PointerSize);
									result = (this.AsInt64Value().Source.SignedBits64 != ((ILMachine.PointerValue)a).AsInt64Value().Source.SignedBits64);
								}
								else
								{
									result = false;
								}
							}
						}
						else
						{
							result = false;
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Compares the raw bit views. After normalizing an indirect operand it accepts only an
			/// Int32 or a pointer and throws InvalidProgramException otherwise. The pointer size
			/// picks 64-bit or 32-bit views for both operand kinds.
			/// </summary>
			public override bool IsGreaterOrEqualUnsigned(ILMachine.StackValue a)
			{
				bool flag = a.IsIndirect();
				if (flag)
				{
					a = a.Normalize();
				}
				bool flag2 = a.IsInt32();
				bool result;
				if (flag2)
				{
					bool flag3 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag3)
					{
						result = (this.AsInt64Value().Source.RawBits64 >= ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.RawBits64);
					}
					else
					{
						result = (this.AsInt32Value().Payload.RawBits32 >= ((ILMachine.PrimitiveValue)a).Payload.RawBits32);
					}
				}
				else
				{
					bool flag4 = a.IsPointer();
					if (flag4)
					{
						bool flag5 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag5)
						{
							result = (this.AsInt64Value().Source.RawBits64 >= ((ILMachine.PointerValue)a).AsInt64Value().Source.RawBits64);
						}
						else
						{
							result = (this.AsInt32Value().Payload.RawBits32 >= ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32);
						}
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
				return result;
			}

			/// <summary>
			/// Same dispatch as IsGreaterOrEqualUnsigned but on signed views, so -1 &gt;= 0 is
			/// false here, while on raw views -1 appears as the largest value.
			/// </summary>
			public override bool IsGreaterOrEqualSigned(ILMachine.StackValue a)
			{
				bool flag = a.IsIndirect();
				if (flag)
				{
					a = a.Normalize();
				}
				bool flag2 = a.IsInt32();
				bool result;
				if (flag2)
				{
					bool flag3 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag3)
					{
						result = (this.AsInt64Value().Source.SignedBits64 >= ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.SignedBits64);
					}
					else
					{
						result = (this.AsInt32Value().Payload.SignedBits32 >= ((ILMachine.PrimitiveValue)a).Payload.SignedBits32);
					}
				}
				else
				{
					bool flag4 = a.IsPointer();
					if (flag4)
					{
						bool flag5 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
						if (flag5)
						{
							result = (this.AsInt64Value().Source.SignedBits64 >= ((ILMachine.PointerValue)a).AsInt64Value().Source.SignedBits64);
						}
						else
						{
							result = (this.AsInt32Value().Payload.SignedBits32 >= ((ILMachine.PointerValue)a).AsInt32Value().Payload.SignedBits32);
						}
					}
					else
					{
						throw new ILMachine.InvalidProgramException();
					}
				}
				return result;
			}

			/// <summary>
			/// Strict form of IsGreaterOrEqualUnsigned on the raw views. A non-pointer operand that
			/// is not an Int32 is rejected with InvalidProgramException before the pointer size is
			/// checked.
			/// </summary>
			public override bool IsGreaterThanUnsigned(ILMachine.StackValue a)
			{
				bool flag = a.IsIndirect();
				if (flag)
				{
					a = a.Normalize();
				}
				bool flag2 = a.IsInt32();
				bool result;
				if (flag2)
				{
					bool flag3 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag3)
					{
						result = (this.AsInt64Value().Source.RawBits64 > ((ILMachine.PrimitiveValue)a).AsInt64Value().Source.RawBits64);
					}
					else
					{
						result = (this.AsInt32Value().Payload.RawBits32 > ((ILMachine.PrimitiveValue)a).Payload.RawBits32);
					}
				}
				else
				{
					bool flag4 = a.IsPointer();
					if (!flag4)
					{
						throw new ILMachine.InvalidProgramException();
					}
					bool flag5 = PlatformInfo.Invoke(PlatformInfo.PointerSize) == 8;
					if (flag5)
					{
						result = (this.AsInt64Value().Source.RawBits64 > ((ILMachine.PointerValue)a).AsInt64Value().Source.RawBits64);
					}
					else
					{
						result = (this.AsInt32Value().Payload.RawBits32 > ((ILMachine.PointerValue)a).AsInt32Value().Payload.RawBits32);
					}
				}
				return result;
			}
		}

	}
}
