/*
 * Plays the training room's cue sounds through the Windows multimedia (MCI) command strings. On
 * first use it opens the three cues from Resources\Sounds beside the assembly under the aliases
 * s_wait, s_pre_but and s_pre_dir, so callers play them with e.g. "play s_wait from 0".
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MelmeNo.TrainingRoom.Utilities
{
    public sealed class Roadie
    {
        private static readonly Roadie _instance = new Roadie();

        public static Roadie Instance
        {
            get { return _instance; }
        }

        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern int mciSendString(string command, StringBuilder returnValue, int returnLength, IntPtr callback);

        /// <summary>
        /// Sends one MCI command string; the sound plays on while the caller goes on.
        /// </summary>
        public void PlaySound(string command)
        {
            mciSendString(command, null, 0, IntPtr.Zero);
        }

        private void OpenSound(string fileName, string alias)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Sounds", fileName);
            PlaySound(String.Format("open \"{0}\" type waveaudio alias {1}", path, alias));
        }

        private Roadie()
        {
            OpenSound("wait.wav", "s_wait");
            OpenSound("pre_but.wav", "s_pre_but");
            OpenSound("pre_dir.wav", "s_pre_dir");
        }
    }
}
