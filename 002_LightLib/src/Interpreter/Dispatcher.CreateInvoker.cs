/*
 * Builds and caches a dynamic-method delegate that calls a reflected method or constructor for the
 * interpreter, taking an untyped receiver and an object[] of arguments. CreateInvoker first looks
 * in one of two static caches, chosen by the nonVirtual flag. On a miss it emits IL that copies
 * each array element into a typed local and loads the receiver. It then pushes each argument by
 * value, by a local's address, or by the address of a field named in the context, issues call or
 * callvirt, turns the result into an object, and writes by-ref values back into the array. The
 * delegate is stored in the matching cache, so a later call with an equal context reuses it.
 */
#pragma warning disable





namespace Interpreter
{
    
    internal partial class ILMachine
    {
        #region 委托实现
        /// <summary>
        /// 委托实现。
        /// </summary>
        internal partial class Dispatcher
        {
            #region 常量声明
            /// <summary>
            /// Keyed by ByRefContext, so two calls share an invoker only when their contexts
            /// compare equal under the dictionary's default comparer. Being static, its entries are
            /// shared across all Dispatcher calls.
            /// </summary>
            private static System.Collections.Generic.Dictionary<ILMachine.ByRefContext, ILMachine.CallSite> nonVirtualCache;                          // 非虚调用的调用委托缓存。

            /// <summary>
            /// Kept apart from nonVirtualCache because one context can map to a call-based invoker
            /// there and a callvirt-based invoker here.
            /// </summary>
            private static System.Collections.Generic.Dictionary<ILMachine.ByRefContext, ILMachine.CallSite> virtualCache;                           // 虚调用的调用委托缓存。
            #endregion 常量声明

            #region 方法
            #region 创建方法 CreateInvoker
            /// <summary>
            /// 创建方法。
            /// </summary>
            /// <param name="method">方法基类</param>
            /// <param name="nonVirtual">非虚调用标识</param>
            /// <param name="context">计算对象</param>
            /// <returns>方法委托</returns>
            private static ILMachine.CallSite CreateInvoker(System.Reflection.MethodBase method, bool nonVirtual, ILMachine.ByRefContext context)
            {
                ILMachine.CallSite cached = null;

                // The same flag picks the cache again when the new delegate is stored at the end,
                // so a lookup and its later store always use the same dictionary.
                if (nonVirtual)
                {
                    if (nonVirtualCache.TryGetValue(context, out cached)) // 如果在非虚调用的缓存中查找到匹配的调用委托。
                    {
                        return cached;
                    }
                }
                else
                {
                    if (virtualCache.TryGetValue(context, out cached)) // 如果在虚调用的缓存中查找到匹配的调用委托。
                    {
                        return cached;
                    }
                }

                // Null when method is not a MethodInfo, for example a ConstructorInfo. Later tests
                // on this value choose between a method call and a constructor call, and decide
                // whether there is a return value to convert.
                System.Reflection.MethodInfo methodInfo = method as System.Reflection.MethodInfo;
                // Emits a method with the signature object(object receiver, object[] args), owned
                // by ILMachine. The final true skips JIT visibility checks, so the emitted body
                // can reach non-public members.
                System.Reflection.Emit.DynamicMethod dynamicMethod = new System.Reflection.Emit.DynamicMethod(
                    string.Empty,
                    SingletonHolder022.GetTypeFromHandle(typeof(object).TypeHandle, SingletonHolder022.Instance),
                    new System.Type[] { SingletonHolder022.GetTypeFromHandle(typeof(object).TypeHandle, SingletonHolder022.Instance), SingletonHolder022.GetTypeFromHandle(typeof(object[]).TypeHandle, SingletonHolder022.Instance) },
                    SingletonHolder022.GetTypeFromHandle(typeof(ILMachine).TypeHandle, SingletonHolder022.Instance), true);
                System.Reflection.Emit.ILGenerator il = MethodBodyEmitter.GetIlGenerator(dynamicMethod, MethodBodyEmitter.DefaultEmitOptions);
                System.Reflection.ParameterInfo[] parameters = StateBox093.GetParameters(method, StateBox093.Item1);
                System.Type[] parameterTypes = new System.Type[parameters.Length];

                // Each parameter's type is read from its ParameterInfo. When the ByRefMarker check
                // matches, the element type read through Item3 is used instead. The local declared
                // for it then holds the value itself, and the call can pass its address.
                for (int index = 0; index < parameterTypes.Length; index++)
                {
                    if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(parameters[index], StateBox036.Item2), FbdFlagHelper.ByRefMarker))
                    {
                        parameterTypes[index] = StateBox036.GetMemberValue(StateBox036.GetMemberValue(parameters[index], StateBox036.Item2), StateBox036.Item3);
                    }
                    else
                    {
                        parameterTypes[index] = StateBox036.GetMemberValue(parameters[index], StateBox036.Item2);
                    }
                }

                // One local per parameter, plus one extra slot at the end when the method check
                // against ValueTypeMarker passes. For example, a two-parameter method in that case
                // gets three locals, and locals[2] holds what unbox yields for the receiver.
                int localCount = parameterTypes.Length;

                if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(method, StateBox036.Item5), FbdFlagHelper.ValueTypeMarker))
                {
                    localCount++;
                }

                System.Reflection.Emit.LocalBuilder[] locals = new System.Reflection.Emit.LocalBuilder[localCount];

                for (int index = 0; index < parameterTypes.Length; index++)
                {
                    // Field arguments get a plain object local with no conversion. The array
                    // element is later cast to the field's owner type and used to take a field
                    // address, rather than being passed as the argument value.
                    if (context.IsFieldArgument(index))
                    {
                        locals[index] = StateBox003.DeclareLocal(il, SingletonHolder022.GetTypeFromHandle(typeof(object).TypeHandle, SingletonHolder022.Instance), StateBox003.Item1);
                    }
                    else
                    {
                        locals[index] = StateBox003.DeclareLocal(il, parameterTypes[index], StateBox003.Item1);
                    }
                }

                if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(method, StateBox036.Item5), FbdFlagHelper.ValueTypeMarker))
                {
                    locals[locals.Length - 1] = StateBox003.DeclareLocal(il, StateBox036.GetMemberValue(StateBox036.GetMemberValue(method, StateBox036.Item5), StateBox036.Item8), StateBox003.Item1);
                }

                // Unpacking loop: ldarg.1, the index and ldelem.ref read args[index], which is
                // converted and stored into its local. All reads from the array therefore finish
                // before the receiver and arguments are pushed.
                for (int index = 0; index < parameterTypes.Length; index++)
                {
                    StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldarg_1, StateBox072.Item1);
                    EmitLoadInt(il, index);
                    StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldelem_Ref, StateBox072.Item1);

                    if (!context.IsFieldArgument(index))
                    {
                        // Value types are unboxed into a copy with unbox.any. Otherwise castclass
                        // runs when the SingletonHolder103 check against object passes, and throws
                        // InvalidCastException for an element of the wrong type.
                        if (FbdFlagHelper.AreEqual(parameterTypes[index], FbdFlagHelper.ValueTypeMarker))
                        {
                            StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Unbox_Any, parameterTypes[index], StateBox076.Item1);
                        }
                        else if (SingletonHolder103.IsAssignable(parameterTypes[index], SingletonHolder022.GetTypeFromHandle(typeof(object).TypeHandle, SingletonHolder022.Instance), SingletonHolder103.Instance2))
                        {
                            StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Castclass, parameterTypes[index], StateBox076.Item1);
                        }
                    }

                    LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Stloc, locals[index], LocalOpEmitter.LocalOperand);
                }

                // An instance call needs the receiver on the stack before the arguments pushed by
                // the next loop. A method matching IsStaticMarker skips this step.
                if (!FbdFlagHelper.AreEqual(method, FbdFlagHelper.IsStaticMarker))
                {
                    StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldarg_0, StateBox072.Item1);

                    // For a value-type receiver, unbox yields a managed pointer into the boxed
                    // object rather than a copy. Any change the callee makes therefore lands in
                    // the box the caller passed in. The pointer is parked in the extra local and
                    // then reloaded.
                    if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(method, StateBox036.Item5), FbdFlagHelper.ValueTypeMarker))
                    {
                        StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Unbox, StateBox036.GetMemberValue(method, StateBox036.Item5), StateBox076.Item1);
                        LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Stloc, locals[locals.Length - 1], LocalOpEmitter.LocalOperand);
                        LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Ldloc_S, locals[locals.Length - 1], LocalOpEmitter.LocalOperand);
                    }
                    else
                    {
                        // A reference receiver is cast to the type read through Item5. A receiver
                        // of another type throws InvalidCastException here, before the call.
                        StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Castclass, StateBox036.GetMemberValue(method, StateBox036.Item5), StateBox076.Item1);
                    }
                }

                for (int index = 0; index < parameterTypes.Length; index++)
                {
                    if (!context.IsFieldArgument(index))
                    {
                        if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(parameters[index], StateBox036.Item2), FbdFlagHelper.ByRefMarker))
                        {
                            // Passing the local's address lets the callee write through the ref.
                            // The write-back loop below then copies that value from the same local
                            // into args[index].
                            LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Ldloca_S, locals[index], LocalOpEmitter.LocalOperand);
                        }
                        else
                        {
                            LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Ldloc, locals[index], LocalOpEmitter.LocalOperand);
                        }
                    }
                    else
                    {
                        // The entry names the field whose address stands in for this argument, so
                        // the callee reads and writes the field directly.
                        ByRefEntry entry = context.GetEntry(index);

                        if (FbdFlagHelper.AreEqual(entry.Field, FbdFlagHelper.StaticFieldMarker))
                        {
                            // A static field needs no owner. Its address comes straight from
                            // ldsflda, and the object stored in this argument's local is not used.
                            SingletonHolder093.EmitFieldOpCode(il, System.Reflection.Emit.OpCodes.Ldsflda, entry.Field, SingletonHolder093.Instance);
                        }
                        else if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(entry.Field, StateBox036.Item5), FbdFlagHelper.ValueTypeMarker))
                        {
                            // A value-type owner is unboxed to a pointer into its box before
                            // ldflda. Writes then reach the field inside the boxed owner, not a
                            // copy of it.
                            LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Ldloc, locals[index], LocalOpEmitter.LocalOperand);

                            StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Unbox, StateBox036.GetMemberValue(entry.Field, StateBox036.Item5), StateBox076.Item1);
                            SingletonHolder093.EmitFieldOpCode(il, System.Reflection.Emit.OpCodes.Ldflda, entry.Field, SingletonHolder093.Instance);
                        }
                        else
                        {
                            LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Ldloc, locals[index], LocalOpEmitter.LocalOperand);

                            // A reference owner is cast to the field's type read through Item5,
                            // then ldflda takes the address of the field on that object.
                            StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Castclass, StateBox036.GetMemberValue(entry.Field, StateBox036.Item5), StateBox076.Item1);
                            SingletonHolder093.EmitFieldOpCode(il, System.Reflection.Emit.OpCodes.Ldflda, entry.Field, SingletonHolder093.Instance);
                        }
                    }
                }

                // call binds exactly to the given method. callvirt dispatches on the receiver's
                // runtime type and throws NullReferenceException when the receiver is null.
                if (nonVirtual)
                {
                    // The StateBox131.IsNull result over methodInfo picks the emitter. The other
                    // branch passes method cast to ConstructorInfo, which is null when method is
                    // not one.
                    if (StateBox131.IsNull(methodInfo, null, StateBox131.Item1))
                    {
                        SingletonHolder096.EmitMethodCall(il, System.Reflection.Emit.OpCodes.Call, methodInfo, null, SingletonHolder096.Instance);
                    }
                    else
                    {
                        ConstructorOpEmitter.EmitConstructorCall(il, System.Reflection.Emit.OpCodes.Call, method as System.Reflection.ConstructorInfo, ConstructorOpEmitter.ConstructorOperand);
                    }
                }
                else
                {
                    if (StateBox131.IsNull(methodInfo, null, StateBox131.Item1))
                    {
                        SingletonHolder096.EmitMethodCall(il, System.Reflection.Emit.OpCodes.Callvirt, methodInfo, null, SingletonHolder096.Instance);
                    }
                    else
                    {
                        ConstructorOpEmitter.EmitConstructorCall(il, System.Reflection.Emit.OpCodes.Callvirt, method as System.Reflection.ConstructorInfo, ConstructorOpEmitter.ConstructorOperand);
                    }
                }

                // When there is no MethodInfo result, or the return type check against void
                // passes, null is pushed so the delegate still has an object to return.
                if (StateBox131.IsNull(methodInfo, null, StateBox131.Item2) || SingletonHolder103.IsAssignable(StateBox036.GetMemberValue(methodInfo, StateBox036.Item4), SingletonHolder022.GetTypeFromHandle(typeof(void).TypeHandle, SingletonHolder022.Instance), SingletonHolder103.Instance1))
                {
                    StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldnull, StateBox072.Item1);
                }
                else if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(methodInfo, StateBox036.Item4), FbdFlagHelper.ByRefMarker))
                {
                    // A by-ref return leaves an address on the stack. It is dereferenced with
                    // ldobj for a value type or ldind.ref otherwise. For example, a method
                    // returning ref int yields a boxed copy of the int, not the reference.
                    System.Type elementType = StateBox036.GetMemberValue(StateBox036.GetMemberValue(methodInfo, StateBox036.Item4), StateBox036.Item3);

                    if (FbdFlagHelper.AreEqual(elementType, FbdFlagHelper.ValueTypeMarker))
                    {
                        StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Ldobj, elementType, StateBox076.Item1);
                    }
                    else
                    {
                        StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldind_Ref, StateBox072.Item1);
                    }

                    if (FbdFlagHelper.AreEqual(elementType, FbdFlagHelper.ValueTypeMarker))
                    {
                        StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Box, elementType, StateBox076.Item1);
                    }
                }
                else if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(methodInfo, StateBox036.Item4), FbdFlagHelper.ValueTypeMarker))
                {
                    // A plain value-type return is boxed so it fits the object return slot.
                    StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Box, StateBox036.GetMemberValue(methodInfo, StateBox036.Item4), StateBox076.Item1);
                }

                // Write-back loop. Each store pushes the array, the index and a value, and
                // stelem.ref consumes all three. The return value left beneath them therefore
                // stays on top of the stack for ret.
                for (int index = 0; index < parameterTypes.Length; index++)
                {
                    if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(parameters[index], StateBox036.Item2), FbdFlagHelper.ByRefMarker))
                    {
                        if (!context.IsFieldArgument(index))
                        {
                            StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldarg_1, StateBox072.Item1);
                            EmitLoadInt(il, index);
                            LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Ldloc, locals[index], LocalOpEmitter.LocalOperand);

                            // The local's own type decides boxing: a local declared for a
                            // value-type element is boxed before it goes back into the object
                            // array.
                            if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(locals[index], StateBox036.Item9), FbdFlagHelper.ValueTypeMarker))
                            {
                                StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Box, StateBox036.GetMemberValue(locals[index], StateBox036.Item9), StateBox076.Item1);
                            }

                            StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Stelem_Ref, StateBox072.Item1);
                        }
                        else
                        {
                            // For field arguments, the write-back depends on whether the entry's
                            // field is static.
                            ByRefEntry entry = context.GetEntry(index);

                            if (FbdFlagHelper.AreEqual(entry.Field, FbdFlagHelper.StaticFieldMarker))
                            {
                                StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldarg_1, StateBox072.Item1);
                                EmitLoadInt(il, index);
                                // For a static field, the field's current value, possibly changed
                                // by the callee, replaces args[index]. It is boxed when the type
                                // read through Item6 is a value type.
                                SingletonHolder093.EmitFieldOpCode(il, System.Reflection.Emit.OpCodes.Ldsfld, entry.Field, SingletonHolder093.Instance);

                                if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(entry.Field, StateBox036.Item6), FbdFlagHelper.ValueTypeMarker))
                                {
                                    StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Box, StateBox036.GetMemberValue(entry.Field, StateBox036.Item6), StateBox076.Item1);
                                }

                                StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Stelem_Ref, StateBox072.Item1);
                            }
                            else
                            {
                                // For an instance field, the local holding the owner object is
                                // stored back. After the call, args[index] keeps the owner, whose
                                // field may now hold a new value.
                                StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ldarg_1, StateBox072.Item1);
                                EmitLoadInt(il, index);
                                LocalOpEmitter.EmitLocalOpCode(il, System.Reflection.Emit.OpCodes.Ldloc, locals[index], LocalOpEmitter.LocalOperand);

                                if (FbdFlagHelper.AreEqual(StateBox036.GetMemberValue(locals[index], StateBox036.Item9), FbdFlagHelper.ValueTypeMarker))
                                {
                                    StateBox076.EmitTypeOpCode(il, System.Reflection.Emit.OpCodes.Box, StateBox036.GetMemberValue(locals[index], StateBox036.Item9), StateBox076.Item1);
                                }

                                StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Stelem_Ref, StateBox072.Item1);
                            }
                        }
                    }
                }

                StateBox072.EmitOpCode(il, System.Reflection.Emit.OpCodes.Ret, StateBox072.Item1);

                // The wrapper binds the finished dynamic method to ILMachine.CallSite. The
                // delegate type has to match the object(object, object[]) signature declared
                // above.
                ILMachine.CallSite invoker = (ILMachine.CallSite)StateBox039.CreateDelegate(dynamicMethod, SingletonHolder022.GetTypeFromHandle(typeof(ILMachine.CallSite).TypeHandle, SingletonHolder022.Instance), StateBox039.Item1);

                // Stored under the same flag that chose the lookup cache, so the next request with
                // an equal context returns this delegate at the top instead of emitting again.
                if (nonVirtual) // 如果是非虚调用的调用委托。
                {
                    nonVirtualCache.Add(context, invoker);
                }
                else // 如果是虚调用的调用委托。
                {
                    virtualCache.Add(context, invoker);
                }

                return invoker;
            }
            #endregion
            #endregion
        }
        #endregion
    }
}
