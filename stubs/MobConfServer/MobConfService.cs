// Stand-in for the MobConf server: the config of a project, encrypted with the default key, and
// the commands of MobCommand, read and answered with the project's Passwd, from its own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElreRex.MobConf;
using ElreRex.MobConf.Protocol;
using ElreRex.MobConf.Protocol.Data;
using ElreRex.MobConf.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MobConfServer
{
    /// <summary>What the server knows of one installation.</summary>
    public class Installation
    {
        public MobCommandType Platform;
        public int GameStarts, LevelStarts, Statistics;
        public float PlayTime;
    }

    public sealed class MobConfService : IDisposable
    {
        public const int DefaultPort = 51600;

        /// <summary>The MobConfig XML file, read on every request, so an edit is served at once.</summary>
        public string ConfigPath;
        public TimeSpan StatisticInterval = TimeSpan.FromDays(1);
        public readonly Dictionary<Guid, Installation> Installations = new Dictionary<Guid, Installation>();
        public string Url { get; private set; }

        private WebApplication m_App;
        private TextWriter m_Log;

        /// <summary>Starts on 127.0.0.1:port (0: a free port, see Url).</summary>
        public static MobConfService Start(int port, string configPath, TextWriter log = null)
        {
            MobConfService s = new MobConfService { ConfigPath = configPath, m_Log = log ?? TextWriter.Null };
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            s.m_App = builder.Build();
            s.m_App.MapGet("/Home/Config/{id:int}", (int id) => s.ConfigAnswer(id));
            s.m_App.MapGet("/Get/Index/{id:int}", (int id) => s.ConfigAnswer(id));
            s.m_App.MapPost("/", (HttpRequest request) => s.CommandAnswer(request));
            s.m_App.StartAsync().GetAwaiter().GetResult();
            s.Url = s.m_App.Urls.First();
            return s;
        }

        public MobConfig LoadConfig(int id)
        {
            MobConfig config = File.Exists(ConfigPath) ? MobSerializeable.Deserialize<MobConfig>(File.ReadAllText(ConfigPath)) : null;
            return config != null && config.Project == id ? config : null;
        }

        private IResult ConfigAnswer(int id)
        {
            MobConfig config = LoadConfig(id);
            m_Log.WriteLine("config " + id + (config == null ? ": unknown project" : ": version " + config.Version));
            return config == null ? Results.NotFound() : Results.Bytes(config.SerializeEncrypted());
        }

        private async Task<IResult> CommandAnswer(HttpRequest request)
        {
            if (!request.HasFormContentType) return Results.BadRequest();
            IFormCollection form = await request.ReadFormAsync();
            IFormFile file = form.Files["command"];
            MobConfig config = int.TryParse(form["id"], out int id) ? LoadConfig(id) : null;
            if (file == null || config == null) return Results.NotFound();
            MemoryStream ms = new MemoryStream();
            await file.CopyToAsync(ms);
            MobRequest command;
            if (!MobSerializeable.TryDeserializeEncrypted(ms.ToArray(), config.Passwd, out command))
            {
                m_Log.WriteLine("command for project " + id + ": unreadable with its Passwd");
                return Results.BadRequest();
            }
            MobAnswer answer;
            lock (Installations) answer = Answer(command, config);
            m_Log.WriteLine(command.Type + " for project " + id + ": " + (answer.Accept ? "accepted" : "refused"));
            return Results.Bytes(answer.SerializeEncrypted(config.Passwd));
        }

        private MobAnswer Answer(MobRequest command, MobConfig config)
        {
            MobAnswer answer = new MobAnswer { ID = command.ID, Accept = true };
            switch (command.Type)
            {
                case MobCommandType.Update:
                    answer.Data = new UpdateData { MobConfigData = config.Version > command.Version ? config : null };
                    break;
                case MobCommandType.Statistics:
                    Installation i;
                    answer.Accept = Installations.TryGetValue(command.InstallationGuid, out i);
                    if (answer.Accept)
                    {
                        i.GameStarts += command.GameStarts;
                        i.LevelStarts += command.LevelStarts;
                        i.PlayTime += command.PlayTime;
                        i.Statistics++;
                        answer.Data = new StatisticData { NextStatisticUpdate = DateTime.Now + StatisticInterval };
                    }
                    break;
                default:
                    Guid guid = Guid.NewGuid();
                    Installations[guid] = new Installation { Platform = command.Type };
                    answer.Data = new NewInstallationData { InstallationGuid = guid };
                    break;
            }
            return answer;
        }

        public void WaitForShutdown()
        {
            m_App.WaitForShutdown();
        }

        public void Dispose()
        {
            m_App.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)m_App).Dispose();
        }
    }
}
