// Stand-in for the whiteboard host program that loads the plug-in: its messenger, timers, logging,
// local settings and signed-in user.
using DalviTra;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DalviTraTools
{
    public static class MessengerHelper
    {
        /// <summary>
        /// The id is the token: a message reaches the actions registered under an equal id. The
        /// actions are kept alive, as closures are otherwise only weakly held.
        /// </summary>
        public static void Register(object recipient, object id, Action<MsgBase> action)
        {
            Messenger.Default.Register(recipient, id, action, true);
        }

        public static void Send(object id, object data = null)
        {
            Messenger.Default.Send(new MsgBase { msgId = id, data = data }, id);
        }
    }
}

namespace DalviTra
{
    public static class TimerHelper
    {
        private static readonly Dictionary<string, Timer> timers = new Dictionary<string, Timer>();

        /// <summary>
        /// Runs the action after ms; a new call with the same key cancels the one still waiting.
        /// The action runs on the caller's SynchronizationContext when it has one.
        /// </summary>
        public static void Deley(int ms, Action action, string key = null)
        {
            key = key ?? Guid.NewGuid().ToString();
            SynchronizationContext context = SynchronizationContext.Current;
            Timer timer = null;
            timer = new Timer(state =>
            {
                lock (timers)
                {
                    if (!timers.TryGetValue(key, out Timer current) || current != timer)
                    {
                        return;
                    }
                    timers.Remove(key);
                }
                timer.Dispose();
                if (context != null)
                {
                    context.Post(s => action(), null);
                }
                else
                {
                    action();
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (timers)
            {
                if (timers.TryGetValue(key, out Timer waiting))
                {
                    waiting.Dispose();
                }
                timers[key] = timer;
            }
            timer.Change(ms, Timeout.Infinite);
        }
    }

    public static class TimeHelper
    {
        public static long GetTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    public static class CloneUtil
    {
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A shallow copy: fields are copied, the objects they point to are shared.
        /// </summary>
        public static T LightClone<T>(T source)
        {
            return source == null ? source : (T)memberwiseClone.Invoke(source, null);
        }
    }

    public static class LogHelper
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class AsynHelper
    {
        public static void AsynDo(Action action)
        {
            Task.Run(action);
        }
    }

    /// <summary>
    /// The host's local key-value store, kept in memory.
    /// </summary>
    public static class ConfigParam
    {
        private static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        public static string Get(string key)
        {
            return values.TryGetValue(key, out string value) ? value : null;
        }

        public static void Set(string key, string value)
        {
            values[key] = value;
        }
    }

    /// <summary>
    /// The sign-in stand-in: whoever signs in sets these.
    /// </summary>
    public static class UserInfo
    {
        public static bool IfLogin;
        public static UserModel User = new UserModel();
        public static TokenModel Token = new TokenModel();

        public class UserModel
        {
            public string user_id;
        }

        public class TokenModel
        {
            public string access_token;
        }
    }
}

namespace DalviTra.ViewModel.General
{
    public static class TipManager
    {
        public static void Tips(string text)
        {
            Console.WriteLine(text);
        }
    }
}
