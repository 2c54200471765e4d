/*
 * Downloads a project's MobConfig synchronously. It requests the configuration URL with the
 * project id appended and blocks the calling thread until the download finishes or about eight
 * seconds pass. It then passes the received bytes through Cryptography.Decrypt and
 * MobSerializeable.Deserialize.
 */
using ElreRex.MobConf.Security;
using UnityEngine;
using System;
using System.Diagnostics;

namespace ElreRex.MobConf
{
    public class Connection
    {
        private const string elrerexUrl = "http://localhost:51600/Get/Index/";



        public static MobConfig DownloadConfig(int idProject)
        {

            WWW handling = new WWW(elrerexUrl + idProject.ToString());
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Busy-waits on the calling thread. After the timeout it breaks and still goes on to
            // decode whatever bytes are present.
            while (!handling.isDone)
            {
                if (sw.Elapsed.TotalSeconds > 8)
                {
                    UnityEngine.Debug.Log("Network Timeout");
                    break;
                }
            }

            // Returns null instead of throwing when decoding fails with either of these two
            // exception types; other exception types propagate.
            try
            {
                return MobSerializeable.Deserialize<MobConfig>(ElreRex.MobConf.Security.Cryptography.Decrypt(handling.bytes));
            }
            catch (InvalidOperationException e)
            {
                UnityEngine.Debug.Log(e.Message);
                return null;
            }
            catch (ArgumentNullException e)
            {
                UnityEngine.Debug.Log(e.Message);
                return null;

            }
        }

    }
}
