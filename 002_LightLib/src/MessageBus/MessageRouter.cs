using System;
using System.Collections.Generic;
using System.Linq;

namespace MessageBus
{
    using LightLib;

    /// <summary>
    /// Holds receivers in sign-up order, which is also delivery order.
    /// </summary>
    static class MessageRouter
    {
        private static List<ILinker> list = new List<ILinker>();

        public static void Register(ILinker a)
        {
            // Duplicate registration is ignored, so one receiver gets each message at most once.
            if (list.Contains(a))
            {
                return;
            }

            list.Add(a);
        }

        public static void Unregister(ILinker a)
        {
            list.Remove(a);
        }

        /// <summary>
        /// Queues delivery on the UI context and returns at once, so no result reaches the caller.
        /// </summary>
        public static void PostMessage(actType a, dataType b = dataType.none, object c = null)
        {
            SettingsStore.AppSettings.UiContext.Post((object d) =>
            {
                SendMessage(a, b, param: c);
            }, null);
        }

        public static object Dispatch(Message a)
        {
            // A ReaderMode switch is first offered as a Request; any receiver answering false
            // vetoes it and no receiver sees the Modes message.
            if (a.action == actType.Modes && a.data == dataType.ReaderMode)
            {
                //Запрос на создание/разрешение ридерного режима.
                var param = SendMessage(actType.Request, dataType.ReaderMode);

                if (param is bool && !(bool)param)
                {
                    return false;
                }
            }

            // Iterates a snapshot so receivers may register or unregister while handling; the
            // Contains check skips ones removed mid-dispatch.
            foreach (var item in list.ToList())
            {
                if (list.Contains(item))
                {
                    item.MsgListener(a);

                    // First receiver that sets Handled stops delivery; later ones never see the
                    // message.
                    if (a.Handled)
                    {
                        break;
                    }
                }
            }
            // Null when no receiver set a result.
            return a.result;
        }

        public static object SendMessage(actType a, dataType b = dataType.none, object param = null, object param1 = null, object param2 = null)
        {
            return Dispatch(new Message { action = a, data = b, param = param, param1 = param1, param2 = param2 });
        }

        public static object SendWithParam(actType a, object b = null)
        {
            return Dispatch(new Message() { action = a, data = dataType.none, param = b });
        }
    }
}
