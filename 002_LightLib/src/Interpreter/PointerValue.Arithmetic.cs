/*
 * Implements integer arithmetic where a pointer value is one operand: subtraction, multiplication,
 * division and remainder, in signed, unsigned and overflow-checked forms. Each method first
 * normalizes the other operand. It then accepts either a primitive or another pointer, and picks
 * 64-bit or 32-bit arithmetic from the platform's native int size. Every successful result is
 * wrapped in a new PointerValue, so the result stays pointer-typed. The overrides compute this op
 * a, while the non-override "From" methods reverse the operands to compute a op this; any other
 * operand kind raises InvalidProgramException.
 */
using System;

namespace Interpreter
{
    internal partial class ILMachine
    {
        private partial class PointerValue : ReferenceValue
        {
            /// <summary>
            /// Computes this minus a as signed values inside checked, so a result outside the
            /// chosen width throws OverflowException rather than producing a wrapped pointer.
            /// </summary>
            public override StackValue Subtract(StackValue a)
            {
                // Normalizing before the kind tests means IsPrimitive and IsPointer inspect the
                // normalized form rather than the value as it arrived.
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    // The size is queried on every call. A native int of 8 bytes selects 64-bit
                    // arithmetic, and any other size falls through to the 32-bit path below.
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        // Both operands are read as 64-bit signed integers, e.g. 0x1000 - 0x10
                        // gives 0xFF0.
                        return new PointerValue(checked(AsInt64Value().Source.Int64 - ((PrimitiveValue)a).AsInt64Value().Source.Int64));
                    }

                    // The checked operator covers the inner int subtraction, so overflow is
                    // detected at 32 bits before widening to long; for example, int.MinValue minus
                    // 1 throws instead of becoming a large positive pointer.
                    return new PointerValue(checked((long)(AsInt32Value().Value.Int32 - ((PrimitiveValue)a).Value.Int32)));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(AsInt64Value().Source.Int64 - ((PointerValue)a).AsInt64Value().Source.Int64));
                    }

                    return new PointerValue(checked((long)(AsInt32Value().Value.Int32 - ((PointerValue)a).AsInt32Value().Value.Int32)));
                }

                // Reached when the normalized operand is neither primitive nor pointer.
                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Reverses Subtract so the argument is the left operand and this pointer the right:
            /// with a = 100 and this = 40, the result is 60, not -40.
            /// </summary>
            public StackValue SubtractFrom(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(((PrimitiveValue)a).AsInt64Value().Source.Int64 - AsInt64Value().Source.Int64));
                    }

                    return new PointerValue(checked((long)(((PrimitiveValue)a).Value.Int32 - AsInt32Value().Value.Int32)));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(((PointerValue)a).AsInt64Value().Source.Int64 - AsInt64Value().Source.Int64));
                    }

                    return new PointerValue(checked((long)(((PointerValue)a).AsInt32Value().Value.Int32 - AsInt32Value().Value.Int32)));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Subtracts a from this as unsigned integers under checked, so a larger subtrahend
            /// throws instead of wrapping. In the 32-bit path, 5 - 7 fails in uint arithmetic and
            /// throws OverflowException.
            /// </summary>
            public override StackValue SubtractUnsigned(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        // In this 64-bit branch, the primitive operand contributes only its 32-bit
                        // unsigned field, which is zero-extended to ulong before the subtraction.
                        return new PointerValue(checked(AsInt64Value().Source.UInt64 - ((PrimitiveValue)a).Value.UInt32));
                    }

                    return new PointerValue(checked((long)(AsInt32Value().Value.UInt32 - ((PrimitiveValue)a).Value.UInt32)));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(AsInt64Value().Source.UInt64 - ((PointerValue)a).AsInt64Value().Source.UInt64));
                    }

                    // The pointer branch widens the uint difference to ulong, whereas the
                    // primitive branch above widens it to long.
                    return new PointerValue(checked((ulong)(AsInt32Value().Value.UInt32 - ((PointerValue)a).AsInt32Value().Value.UInt32)));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Unsigned counterpart of SubtractFrom: computes a minus this, and throws on underflow
            /// when this is the larger unsigned value.
            /// </summary>
            public StackValue SubtractFromUnsigned(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        // The primitive operand's 32-bit unsigned field is zero-extended and
                        // reduced by this pointer's full 64-bit unsigned value, e.g. 10 - 3 gives
                        // 7, while 3 - 10 throws.
                        return new PointerValue(checked(((PrimitiveValue)a).Value.UInt32 - AsInt64Value().Source.UInt64));
                    }

                    return new PointerValue(checked((long)(((PrimitiveValue)a).Value.UInt32 - AsInt32Value().Value.UInt32)));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(((PointerValue)a).AsInt64Value().Source.UInt64 - AsInt64Value().Source.UInt64));
                    }

                    return new PointerValue(checked((ulong)(((PointerValue)a).AsInt32Value().Value.UInt32 - AsInt32Value().Value.UInt32)));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Unlike CheckedMultiply, it applies no checked operator, so overflow behaviour
            /// follows the arithmetic context the project is compiled with.
            /// </summary>
            public override StackValue Multiply(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        // Both operands are read as 64-bit signed values and multiplied at that
                        // width.
                        return new PointerValue(AsInt64Value().Source.Int64 * ((PrimitiveValue)a).AsInt64Value().Source.Int64);
                    }

                    return new PointerValue((long)(AsInt32Value().Value.Int32 * ((PrimitiveValue)a).Value.Int32));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(AsInt64Value().Source.Int64 * ((PointerValue)a).AsInt64Value().Source.Int64);
                    }

                    return new PointerValue((long)(AsInt32Value().Value.Int32 * ((PointerValue)a).AsInt32Value().Value.Int32));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Has the same shape as Multiply, but each product is computed inside checked. In the
            /// 32-bit path, 65536 * 65536 exceeds int.MaxValue and throws OverflowException.
            /// </summary>
            public override StackValue CheckedMultiply(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(AsInt64Value().Source.Int64 * ((PrimitiveValue)a).AsInt64Value().Source.Int64));
                    }

                    // The int product is checked before it is widened to long, so the 32-bit limit
                    // applies rather than the 64-bit one.
                    return new PointerValue(checked((long)(AsInt32Value().Value.Int32 * ((PrimitiveValue)a).Value.Int32)));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(AsInt64Value().Source.Int64 * ((PointerValue)a).AsInt64Value().Source.Int64));
                    }

                    return new PointerValue(checked((long)(AsInt32Value().Value.Int32 * ((PointerValue)a).AsInt32Value().Value.Int32)));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Multiplies as unsigned integers under checked, so a product too large for the chosen
            /// unsigned width throws.
            /// </summary>
            public override StackValue MultiplyUnsigned(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        // As in SubtractUnsigned, the primitive operand supplies only its
                        // zero-extended 32-bit unsigned field.
                        return new PointerValue(checked(AsInt64Value().Source.UInt64 * ((PrimitiveValue)a).Value.UInt32));
                    }

                    return new PointerValue(checked((long)(AsInt32Value().Value.UInt32 * ((PrimitiveValue)a).Value.UInt32)));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(checked(AsInt64Value().Source.UInt64 * ((PointerValue)a).AsInt64Value().Source.UInt64));
                    }

                    // The pointer branch widens the uint product to ulong, while the primitive
                    // branch widens it to long.
                    return new PointerValue(checked((ulong)(AsInt32Value().Value.UInt32 * ((PointerValue)a).AsInt32Value().Value.UInt32)));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Signed integer division truncates toward zero, e.g. -7 / 2 gives -3. A zero divisor
            /// throws DivideByZeroException, because integer division in C# does this regardless of
            /// checked.
            /// </summary>
            public override StackValue Divide(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(AsInt64Value().Source.Int64 / ((PrimitiveValue)a).AsInt64Value().Source.Int64);
                    }

                    return new PointerValue((long)(AsInt32Value().Value.Int32 / ((PrimitiveValue)a).Value.Int32));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(AsInt64Value().Source.Int64 / ((PointerValue)a).AsInt64Value().Source.Int64);
                    }

                    return new PointerValue((long)(AsInt32Value().Value.Int32 / ((PointerValue)a).AsInt32Value().Value.Int32));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Reversed division computes a / this, so here this pointer is the divisor; a pointer
            /// whose value is zero throws DivideByZeroException.
            /// </summary>
            public StackValue DivideFrom(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(((PrimitiveValue)a).AsInt64Value().Source.Int64 / AsInt64Value().Source.Int64);
                    }

                    // The primitive operand's Int32 field is divided by this pointer's 32-bit
                    // value, and the quotient is then widened to long.
                    return new PointerValue((long)(((PrimitiveValue)a).Value.Int32 / AsInt32Value().Value.Int32));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(((PointerValue)a).AsInt64Value().Source.Int64 / AsInt64Value().Source.Int64);
                    }

                    return new PointerValue((long)(((PointerValue)a).AsInt32Value().Value.Int32 / AsInt32Value().Value.Int32));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Treats both operands' bits as unsigned before dividing. On the 64-bit path, a
            /// pointer whose signed value is -1 divided by 2 gives 9223372036854775807, whereas
            /// Divide gives 0.
            /// </summary>
            public override StackValue DivideUnsigned(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        // Unlike SubtractUnsigned and MultiplyUnsigned, this primitive branch
                        // reads the operand's full 64-bit unsigned value rather than only its
                        // 32-bit field.
                        return new PointerValue(AsInt64Value().Source.UInt64 / ((PrimitiveValue)a).AsInt64Value().Source.UInt64);
                    }

                    return new PointerValue((long)(AsInt32Value().Value.UInt32 / ((PrimitiveValue)a).Value.UInt32));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(AsInt64Value().Source.UInt64 / ((PointerValue)a).AsInt64Value().Source.UInt64);
                    }

                    // The uint quotient is widened to ulong here, and to long in the primitive
                    // branch.
                    return new PointerValue((ulong)(AsInt32Value().Value.UInt32 / ((PointerValue)a).AsInt32Value().Value.UInt32));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Unsigned reversed division computes a / this with both read as unsigned, and throws
            /// DivideByZeroException when this pointer is zero.
            /// </summary>
            public StackValue DivideFromUnsigned(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(((PrimitiveValue)a).AsInt64Value().Source.UInt64 / AsInt64Value().Source.UInt64);
                    }

                    // Both 32-bit values are read as uint, e.g. 4294967295 / 2 gives 2147483647,
                    // which is then widened to long.
                    return new PointerValue((long)(((PrimitiveValue)a).Value.UInt32 / AsInt32Value().Value.UInt32));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(((PointerValue)a).AsInt64Value().Source.UInt64 / AsInt64Value().Source.UInt64);
                    }

                    return new PointerValue((ulong)(((PointerValue)a).AsInt32Value().Value.UInt32 / AsInt32Value().Value.UInt32));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// The signed remainder takes the sign of the dividend, this pointer, e.g. -7 % 3 gives
            /// -1 and 7 % -3 gives 1. A zero divisor throws DivideByZeroException.
            /// </summary>
            public override StackValue Modulo(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(AsInt64Value().Source.Int64 % ((PrimitiveValue)a).AsInt64Value().Source.Int64);
                    }

                    // The remainder is computed at 32 bits, then widened to long.
                    return new PointerValue((long)(AsInt32Value().Value.Int32 % ((PrimitiveValue)a).Value.Int32));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(AsInt64Value().Source.Int64 % ((PointerValue)a).AsInt64Value().Source.Int64);
                    }

                    return new PointerValue((long)(AsInt32Value().Value.Int32 % ((PointerValue)a).AsInt32Value().Value.Int32));
                }

                throw new ILMachine.InvalidProgramException();
            }

            /// <summary>
            /// Reversed remainder computes a % this, e.g. a = 10 and this = 4 gives 2. This pointer
            /// is the divisor, so a zero pointer throws.
            /// </summary>
            public StackValue ModuloFrom(StackValue a)
            {
                if (a.NeedsNormalization())
                {
                    a = a.Normalize();
                }

                if (a.IsPrimitive())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(((PrimitiveValue)a).AsInt64Value().Source.Int64 % AsInt64Value().Source.Int64);
                    }

                    return new PointerValue((long)(((PrimitiveValue)a).Value.Int32 % AsInt32Value().Value.Int32));
                }

                if (a.IsPointer())
                {
                    if (PlatformInfo.SizeOf(PlatformInfo.NativeIntType) == 8)
                    {
                        return new PointerValue(((PointerValue)a).AsInt64Value().Source.Int64 % AsInt64Value().Source.Int64);
                    }

                    // Here both operands are pointers, and each is read through AsInt32Value
                    // before the 32-bit remainder is taken.
                    return new PointerValue((long)(((PointerValue)a).AsInt32Value().Value.Int32 % AsInt32Value().Value.Int32));
                }

                // Reached when the normalized operand is neither primitive nor pointer, as in
                // every other method here.
                throw new ILMachine.InvalidProgramException();
            }
        }
    }
}
