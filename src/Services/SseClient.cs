using System.Text;

namespace valtevik.Services;

/// <summary>
/// Event stays "message" when the stream sends no "event:" line.
/// </summary>
public class SseEvent
{
    public string Event { get; set; } = "message";
    public string Data { get; set; } = "";
}

/// <summary>
/// Reads a server-sent event stream: "event:" names the event, "data:" lines make up its
/// data, and a blank line hands the event to the handler. Runs until Disconnect.
/// </summary>
public class SseClient
{
    private readonly HttpClient _httpClient;
    private readonly string _userAgent;
    private CancellationTokenSource _streamCts;

    public SseClient(HttpClient httpClient, string userAgent)
    {
        _httpClient = httpClient;
        _userAgent = userAgent;
    }

    public void Connect(Uri url, Dictionary<string, string> headers, string name, Action<SseEvent> eventHandler, string source)
    {
        // Only one stream runs at a time: any previous connection is cancelled before the new one
        // starts.
        Disconnect();
        var cts = _streamCts = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                request.Headers.TryAddWithoutValidation("User-Agent", _userAgent);

                // ResponseHeadersRead returns once the headers arrive, so the open-ended body is
                // read as a stream rather than buffered whole.
                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                response.EnsureSuccessStatusCode();
                using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cts.Token));

                var current = new SseEvent();
                var data = new StringBuilder();
                while (await reader.ReadLineAsync(cts.Token) is { } line)
                {
                    if (line.Length == 0)
                    {
                        // A blank line with no data lines dispatches nothing, but it still resets
                        // the event name.
                        if (data.Length > 0)
                        {
                            current.Data = data.ToString();
                            eventHandler(current);
                        }
                        current = new SseEvent();
                        data.Clear();
                    }
                    else if (line.StartsWith("event:"))
                    {
                        current.Event = line[6..].Trim();
                    }
                    else if (line.StartsWith("data:"))
                    {
                        if (data.Length > 0) data.Append('\n');
                        // For example, "data: a" then "data: b" gives "a\nb". The slice drops the
                        // "data:" prefix and TrimStart drops the space after it.
                        data.Append(line[5..].TrimStart());
                    }
                }
            }
            catch (Exception ex)
            {
                // Disconnect also ends the loop with an exception, so only failures of a stream
                // that is still wanted are logged.
                if (!cts.IsCancellationRequested)
                    System.Diagnostics.Debug.WriteLine($"[{name}/{source}] stream ended: {ex.Message}");
            }
        });
    }

    public void Disconnect()
    {
        _streamCts?.Cancel();
        _streamCts = null;
    }
}
