// Stand-in for Windows Media Player's COM interop (WMPLib), which no registry serves and the .NET
// SDK can't reference. It has only the members that MainWindow calls and hands the playback on to
// WPF's MediaPlayer.
using System;
using System.Windows.Media;

namespace WMPLib
{
    /// <summary>
    /// Plays one file at a time. URL opens it, settings decide how it plays and controls drive it.
    /// </summary>
    public class WindowsMediaPlayer
    {
        internal readonly MediaPlayer player = new MediaPlayer();
        internal string state = "none";
        private string url;

        public PlayerSettings settings;
        public PlayerControls controls;

        public WindowsMediaPlayer()
        {
            settings = new PlayerSettings(this);
            controls = new PlayerControls(this);
            // Loop mode starts the file again at its end; otherwise the player stops there.
            player.MediaEnded += (s, e) =>
            {
                if (settings.loop)
                {
                    player.Position = TimeSpan.Zero;
                    player.Play();
                }
                else
                {
                    controls.stop();
                }
            };
        }

        /// <summary>
        /// Opens the file; with autoStart on it starts playing at once.
        /// </summary>
        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                player.Open(new Uri(value));
                state = "stopped";
                if (settings.autoStart) controls.play();
            }
        }
    }

    public class PlayerSettings
    {
        private WindowsMediaPlayer owner;
        internal bool loop;

        internal PlayerSettings(WindowsMediaPlayer owner)
        {
            this.owner = owner;
        }

        public bool autoStart = true;

        /// <summary>
        /// Only the "loop" mode is known; other modes are ignored.
        /// </summary>
        public void setMode(string mode, bool on)
        {
            if (mode == "loop") loop = on;
        }

        /// <summary>
        /// 0 to 100, mapped onto the 0 to 1 of MediaPlayer.Volume.
        /// </summary>
        public int volume
        {
            get { return (int)Math.Round(owner.player.Volume * 100); }
            set { owner.player.Volume = value / 100.0; }
        }
    }

    public class PlayerControls
    {
        private WindowsMediaPlayer owner;

        internal PlayerControls(WindowsMediaPlayer owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// True when the named control can act now: play once a file is open and not playing, stop
        /// while playing or paused, pause while playing.
        /// </summary>
        public bool this[string name]
        {
            get
            {
                switch (name)
                {
                    case "play": return owner.state == "stopped" || owner.state == "paused";
                    case "stop": return owner.state == "playing" || owner.state == "paused";
                    case "pause": return owner.state == "playing";
                    default: return false;
                }
            }
        }

        public void play()
        {
            owner.player.Play();
            owner.state = "playing";
        }

        public void stop()
        {
            owner.player.Stop();
            owner.state = "stopped";
        }

        public void pause()
        {
            owner.player.Pause();
            owner.state = "paused";
        }
    }
}
