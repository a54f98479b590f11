/*
 * Turns typed chat input into events for the host to handle. ProcessMessage is the entry point:
 * plain text goes out through Message, and text starting with '/' goes through ProcessChatCommand.
 * ProcessChatCommand tries each Process* handler in a fixed order. Each handler returns true once
 * it has claimed the command, even when it only reported a usage error through CommandError. The
 * Admin flag decides whether the welcome, broadcast, ban and mute handlers can claim anything;
 * when it is false those commands fall through to "Command not recognized."
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Tempest.Client
{
    public class ChatSendBox : TextBox
    {
        /// <summary>
        /// Raised with the whole typed line for anything not starting with '/'. Every event here is
        /// checked for null before it is raised, so input with no subscriber is silently dropped.
        /// </summary>
        public event MessageDelegate Message;
        /// <summary>
        /// Raised with two strings, the recipient and then the message body, split as
        /// ProcessPrivateMessage describes.
        /// </summary>
        public event ParameterizedMessageDelegate PrivateMessage;
        public event MessageDelegate Ignore;
        public event MessageDelegate Unignore;
        public event MessageDelegate SetServerWelcome;
        public event MessageDelegate Broadcast;
        public event MessageDelegate Ban;
        public event MessageDelegate Unban;
        public event MessageDelegate Mute;
        public event MessageDelegate Unmute;
        public event MessageDelegate CommandError;

        /// <summary>
        /// When false, the four admin handlers return false straight away, so "/ban x" is reported
        /// as unrecognized rather than refused.
        /// </summary>
        public bool Admin { get; set; }

        public ChatSendBox()
            : base()
        {
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        public void ProcessMessage()
        {
            // Empty input returns before the clear at the end, so nothing is raised and the box is
            // left as it is.
            if (Text == "")
                return;

            if (Text[0] == '/')
                ProcessChatCommand(Text);
            else
            {
                if (Message != null)
                    Message(Text);
            }

            // The box is cleared after the events have run, whether a command succeeded or was
            // reported as an error.
            Text = "";
        }

        private void ProcessChatCommand(string text)
        {
            // The slash is stripped and the rest is split at the first space only, so the second
            // item keeps any later spaces; "/ignore john smith" gives ["ignore", "john smith"]. A
            // bare "/" leaves [""], which no handler matches.
            text = text.Remove(0, 1);
            string[] items = text.Split(new char[] { ' ' }, 2);
            if (ProcessPrivateMessage(items))
                return;
            if (ProcessIgnore(items))
                return;
            if (ProcessUnignore(items))
                return;
            if (ProcessSetServerWelcome(items))
                return;
            if (ProcessBroadcastMessage(items))
                return;
            if (ProcessBan(items))
                return;
            if (ProcessMute(items))
                return;
            // Reached only when every handler returned false. Command words are compared with
            // case-sensitive equality, so "/W" also lands here.
            InvokeCommandError("Command not recognized.");
        }

        private bool ProcessPrivateMessage(string[] items)
        {
            // The four aliases w, msg, pm and whisper are treated alike.
            if (items[0] != "w" && items[0] != "msg" && items[0] != "pm" && items[0] != "whisper")
                return false;
            if (items.Length != 2)
            {
                InvokeCommandError("You must enter a private message recipient.");
                return true;
            }
            // The remainder is split again into recipient and body; "/w bob hi there" raises
            // PrivateMessage("bob", "hi there"). "/w bob" or "/w bob " fails the next check with
            // the missing-message error.
            items = items[1].Split(new char[] { ' ' }, 2);
            if (items.Length != 2 || string.IsNullOrEmpty(items[1]))
            {
                InvokeCommandError("You must enter a message.");
                return true;
            }
            if (PrivateMessage != null)
                PrivateMessage(items[0], items[1]);
            return true;
        }

        private bool ProcessIgnore(string[] items)
        {
            if (items[0] != "ignore")
                return false;
            // Split was limited to two parts, so Length < 2 here is the same test as the != 2 used
            // elsewhere. A trailing space ("/ignore ") gives an empty second item and is rejected
            // too.
            if (items.Length < 2 || string.IsNullOrEmpty(items[1]))
            {
                InvokeCommandError("You must enter a player to ignore.");
                return true;
            }
            if (Ignore != null)
                Ignore(items[1]);
            return true;
        }

        private bool ProcessUnignore(string[] items)
        {
            if (items[0] != "unignore")
                return false;
            if (items.Length < 2 || string.IsNullOrEmpty(items[1]))
            {
                InvokeCommandError("You must enter a player to unignore.");
                return true;
            }
            if (Unignore != null)
                Unignore(items[1]);
            return true;
        }

        private bool ProcessSetServerWelcome(string[] items)
        {
            if (!Admin)
                return false;
            if (items[0] != "welcome")
                return false;
            if (items.Length != 2 || string.IsNullOrEmpty(items[1]))
            {
                InvokeCommandError("You must enter a message.");
                return true;
            }
            if (SetServerWelcome != null)
                SetServerWelcome(items[1]);
            return true;

        }

        private bool ProcessBroadcastMessage(string[] items)
        {
            if (!Admin)
                return false;
            if (items[0] != "bc" && items[0] != "broadcast")
                return false;
            if (items.Length != 2 || string.IsNullOrEmpty(items[1]))
            {
                InvokeCommandError("You must enter a message.");
                return true;
            }
            if (Broadcast != null)
                Broadcast(items[1]);
            return true;

        }

        private bool ProcessBan(string[] items)
        {
            if (!Admin)
                return false;
            // Ban and unban share one handler and the same name check; the command word then picks
            // which event is raised.
            if (items[0] != "ban" && items[0] != "unban")
                return false;
            if (items.Length != 2 || string.IsNullOrEmpty(items[1]))
            {
                InvokeCommandError("You must enter a player name.");
                return true;
            }
            if (items[0] == "ban")
            {
                if (Ban != null)
                    Ban(items[1]);
            }
            else
            {
                if (Unban != null)
                    Unban(items[1]);
            }

            return true;
        }

        private bool ProcessMute(string[] items)
        {
            if (!Admin)
                return false;
            // Mute and unmute are handled the same way as ban and unban.
            if (items[0] != "mute" && items[0] != "unmute")
                return false;
            if (items.Length != 2 || string.IsNullOrEmpty(items[1]))
            {
                InvokeCommandError("You must enter a player name.");
                return true;
            }
            if (items[0] == "mute")
            {
                if (Mute != null)
                    Mute(items[1]);
            }
            else
            {
                if (Unmute != null)
                    Unmute(items[1]);
            }

            return true;
        }

        private void InvokeCommandError(string message)
        {
            if (CommandError != null)
                CommandError(message);
        }
    }
}
