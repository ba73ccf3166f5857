/*
 * Keeps a static list of ILinker listeners and delivers each Message to them in registration order
 * until one sets Handled, then returns the message's result. SendMessage and SendWithParam build
 * and dispatch a message at once. PostMessage defers sending to the UI context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MessageBus
{
    using LightLib;

    static class MessageRouter
    {
        private static List<ILinker> list = new List<ILinker>();

        public static void Register(ILinker listener)
        {
            if (list.Contains(listener))
            {
                return;
            }

            list.Add(listener);
        }

        public static void Unregister(ILinker listener)
        {
            list.Remove(listener);
        }

        /// <summary>
        /// Post returns immediately and discards the result. The message is dispatched later on the
        /// UI context from the settings.
        /// </summary>
        public static void PostMessage(actType action, dataType data = dataType.none, object param = null)
        {
            SettingsStore.AppSettings.UiContext.Post((object d) =>
            {
                SendMessage(action, data, param);
            }, null);
        }

        public static object Dispatch(Message message)
        {
            // Before a ReaderMode switch, listeners are asked with a Request message. An explicit
            // false vetoes the switch and returns false, while null or any other answer lets it
            // proceed.
            if (message.action == actType.Modes && message.data == dataType.ReaderMode)
            {
                //Запрос на создание/разрешение ридерного режима.
                var param = SendMessage(actType.Request, dataType.ReaderMode);

                if (param is bool && !(bool)param)
                {
                    return false;
                }
            }

            // Iterating over a copy lets listeners register or unregister during delivery, and the
            // Contains check skips one removed earlier in the same pass.
            foreach (var item in list.ToList())
            {
                if (list.Contains(item))
                {
                    item.MsgListener(message);

                    if (message.Handled)
                    {
                        break;
                    }
                }
            }
            return message.result;
        }

        public static object SendMessage(actType action, dataType data = dataType.none, object param = null, object param1 = null, object param2 = null)
        {
            return Dispatch(new Message { action = action, data = data, param = param, param1 = param1, param2 = param2 });
        }

        public static object SendWithParam(actType action, object param = null)
        {
            return Dispatch(new Message() { action = action, data = dataType.none, param = param });
        }
    }
}
