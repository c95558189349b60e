using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsPhonePCApp.Framework
{
    /// <summary>
    /// Passes messages between parts of the application: each message goes to every action registered for its type.
    /// </summary>
    public class Messenger
    {
        private static readonly Messenger DefaultMessenger = new Messenger();
        /// <summary>
        /// Actions for every message type share one list, and registrations are never removed.
        /// </summary>
        private readonly List<Delegate> actions = new List<Delegate>();

        public static Messenger Default
        {
            get { return DefaultMessenger; }
        }

        public void Register<T>(Action<T> action)
        {
            lock (actions)
            {
                actions.Add(action);
            }
        }

        public void Send<T>(T message)
        {
            List<Action<T>> receivers;
            lock (actions)
            {
                // The list is copied under the lock so actions run outside it. An action
                // registered during a Send does not receive that message.
                receivers = actions.OfType<Action<T>>().ToList();
            }

            // An action that throws stops the remaining ones, and the exception reaches the
            // sender.
            receivers.ForEach(action => action(message));
        }
    }
}
