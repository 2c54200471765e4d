// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// WWW and WWWForm, the engine's HTTP client, as the item shop (003) calls them: real HTTP requests;
// bytes is null when a request failed.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine;

public partial class WWW
{
    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private readonly Task<byte[]> m_Request;

    /// <summary>GET url.</summary>
    public WWW(string url) : this(url, null) { }

    /// <summary>POST the form as multipart/form-data (GET when form is null).</summary>
    public WWW(string url, WWWForm form)
    {
        m_Request = Task.Run(() => Fetch(url, form));
    }

    public bool isDone { get { return m_Request.IsCompleted; } }

    /// <summary>The answer's body; null while loading, on a failed connection or an HTTP error status.</summary>
    public byte[] bytes { get { return m_Request.IsCompleted ? m_Request.Result : null; } }

    private static async Task<byte[]> Fetch(string url, WWWForm form)
    {
        try
        {
            using (HttpResponseMessage r = form == null ? await Client.GetAsync(url) : await Client.PostAsync(url, form.Content()))
                return r.IsSuccessStatusCode ? await r.Content.ReadAsByteArrayAsync() : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}

public partial class WWWForm
{
    private readonly List<Action<MultipartFormDataContent>> m_Parts = new List<Action<MultipartFormDataContent>>();

    public void AddField(string fieldName, string value)
    {
        m_Parts.Add(c => c.Add(new StringContent(value), fieldName));
    }

    /// <summary>A file part, as the engine sends it: file.dat, application/octet-stream unless given.</summary>
    public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
    {
        m_Parts.Add(c =>
        {
            ByteArrayContent b = new ByteArrayContent(contents);
            b.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            c.Add(b, fieldName, fileName ?? "file.dat");
        });
    }

    internal MultipartFormDataContent Content()
    {
        MultipartFormDataContent c = new MultipartFormDataContent();
        foreach (Action<MultipartFormDataContent> part in m_Parts) part(c);
        return c;
    }
}
