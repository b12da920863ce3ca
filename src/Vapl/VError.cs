/*
 * Keeps a fixed table of error codes with Japanese, English and system texts, and hands out copies
 * of its entries. Get builds the single table on first use and returns a clone, so callers can
 * attach retry and finish handlers or an Argument to their item without changing the table. Each
 * Item runs its retry or finish handlers once and then drops them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Vapl
{
    /// <summary>
    /// シンプルなエラー管理
    /// </summary>
    public class VError
    {
        // Unknown
        public const int UNKNOWN = 4000;

        // Play check cgi will always return 200 even if the error occured
        public const int USER_PLAY_CHECK = 4001;

        // can't read server because of the lack of traffic ?
        public const int DOWNLOAD_STORY = 4002;

        // invalid config
        public const int CONFIG_CLEAR = 4003;

        // can not write story file
        public const int CAN_NOT_WRITE = 4004;

        // invalid scenario
        public const int NEXT_SCENARIO = 4100;

        /// <summary>
        /// Created by the first Get call and kept in this static field afterwards.
        /// </summary>
        private static VError _Instance;

        private List<Item> _Errors = new List<Item>();

        private VError()
        {
            _Errors.Add(new Item(UNKNOWN, "Unknown error"));
            _Errors.Add(new Item(USER_PLAY_CHECK, "通信エラーです。再度接続します。", "Failed to read data. Trying to reconnect.", "CanNotCheckUserPlay"));
            _Errors.Add(new Item(DOWNLOAD_STORY, "通信エラーです。再度接続します。", "Failed to read data. Trying to reconnect.", "CanNotDownloadStory"));
            _Errors.Add(new Item(CONFIG_CLEAR, "タイトルへ戻ります", "Return to the main menu.", "InvalidConfig"));
            _Errors.Add(new Item(CAN_NOT_WRITE, "端末の空き容量が足りません。不要なデータを削除し、端末の空き領域を増やしてください。", "There isn’t enough free space on your device. Please delete unnecessary data.", "NotEnoughStorage"));
            _Errors.Add(new Item(NEXT_SCENARIO, "取得できないシナリオです", "This story is not currently available.", "InvalidScenario"));
        }

        /// <summary>
        /// Returns a clone of the first entry with a matching code. An unknown code returns an
        /// empty Item with Code -1 and null texts, not the UNKNOWN entry.
        /// </summary>
        public static Item Get(int code)
        {
            if (_Instance == null)
                _Instance = new VError();

            foreach (Item e in _Instance._Errors)
            {
                if (e.Code == code)
                    return e.Clone();
            }

            return new Item();
        }

        /// <summary>
        /// JSONパースで問題が起きないように、エラーメッセージを変換する
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SafeConvert(string str)
        {
            // Only the space character is removed, not tabs or other whitespace. For example, "a =
            // b, c;d" becomes "a=b,c;d", then "a:b,c;d", then "a:b&c&d". A null str throws from
            // Regex.Replace.
            System.Text.RegularExpressions.Regex space = new System.Text.RegularExpressions.Regex(@"[ ]+");
            System.Text.RegularExpressions.Regex equal = new System.Text.RegularExpressions.Regex(@"[=]");
            System.Text.RegularExpressions.Regex other = new System.Text.RegularExpressions.Regex("[,;\n]");

            str = space.Replace(str, string.Empty);
            str = equal.Replace(str, ":");
            str = other.Replace(str, "&");

            return str;
        }

        public delegate void ReceiveErrorHandler(object sender, VError.Item error);
        public delegate void RetryHandler(VError.Item error);
        public delegate void FinishHandler(VError.Item error);

        public class Item
        {
            /// <summary>
            /// -1 marks an item that did not come from a table entry.
            /// </summary>
            public int Code = -1;
            public string ForJapanese;
            public string ForEnglish;
            public string ForSystem;
            /// <summary>
            /// Free slot for caller data; Clone copies the reference, so clones share the object.
            /// </summary>
            public object Argument;

            public Item()
            {
            }

            public Item(int code, string forJapanese, string forEnglish, string forSystem)
            {
                Code = code;
                ForJapanese = forJapanese;
                ForEnglish = forEnglish;
                ForSystem = forSystem;
            }

            /// <summary>
            /// Uses one text for the Japanese, English and system slots, as for the UNKNOWN entry.
            /// </summary>
            public Item(int code, string forUserAndSystem) :
                this(code, forUserAndSystem, forUserAndSystem, forUserAndSystem)
            {
            }

            /// <summary>
            /// MemberwiseClone also copies the event delegate fields, so a clone made after
            /// handlers were attached calls the same handlers.
            /// </summary>
            public Item Clone()
            {
                return (Item)MemberwiseClone();
            }

            public bool IsEnableFinish()
            {
                return OnFinish != null;
            }

            public bool IsEnableRetry()
            {
                return OnRetry != null;
            }

            public event RetryHandler OnRetry;
            public event FinishHandler OnFinish;

            /// <summary>
            /// Handlers run at most once: they are removed after the call, so a second InvokeRetry
            /// does nothing and IsEnableRetry turns false. A handler added during the call is
            /// removed too, and if a handler throws, the removal is skipped.
            /// </summary>
            public void InvokeRetry()
            {
                if (OnRetry != null)
                    OnRetry(this);

                OnRetry = null;
            }

            /// <summary>
            /// Same one-shot behaviour for finish handlers, including the effect on IsEnableFinish.
            /// </summary>
            public void InvokeFinish()
            {
                if (OnFinish != null)
                    OnFinish(this);

                OnFinish = null;
            }
        }
    }
}
