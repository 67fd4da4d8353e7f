/*
 * Wraps the server's HTTP API for the app on one shared HttpClient whose default headers carry an
 * API key, a client name and the current session, and opens the server's event stream through
 * SseClient. The constructor applies the session AuthStateService holds, then applies it again
 * whenever that service reports a SessionCookie change; SetToken does the same on demand. Most
 * calls build a query string from escaped values, send it, and pass the response to
 * HandleResponse, which throws the raw body on a non-success status and otherwise unwraps the
 * "message" envelope through ParseEnvelope. Order detail, login, ticket submission and the session
 * ping read the body themselves, because they accept other shapes or report failure as values
 * instead of exceptions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Net.Http.Json;
using System.Text.Json;

namespace valtevik.Services
{
    public partial class ApiService
    {
        /// <summary>
        /// The single client for every call, also handed to the SSE client; its
        /// DefaultRequestHeaders are shared state, so a session change made there applies to every
        /// later request.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _baseUrlPlain;
        private readonly SseClient _sseClient;
        /// <summary>
        /// Rebuilt on each read by plain concatenation, so a base URL that ends in "/" would give
        /// "//" before the events path.
        /// </summary>
        private Uri SseStreamUrl => new(_baseUrlPlain + "/api/events/stream/?eid=1");

        public ApiService(AuthStateService authStateService)
        {
            // A request that takes longer than the 20-second Timeout is cancelled and surfaces to
            // the caller as an exception.
            var handler = new HttpClientHandler();
            _httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(20)
            };
            _baseUrlPlain = Constants.BaseUrlPlainValue;
            _sseClient = new SseClient(_httpClient, "VeldeniaCustomerMobile/1.0");
            
            // Default headers ride on every request sent through _httpClient from here on, so no
            // method below has to add the key or the client name itself.
            _httpClient.DefaultRequestHeaders.Add(Constants.ApiKeyHeaderValue, Constants.ApiKeyValue);
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "VeldeniaCustomerMobile/1.0");
            
            // Applying the session here means one already restored before this service is built is
            // used at once; the handler below keeps both headers in step after that, for as long
            // as this service lives.
            ApplySessionCookieHeader(authStateService.SessionCookie);
            authStateService.PropertyChanged += (_, args) =>
            {
                // Only a SessionCookie change touches the headers; every other property change on
                // the auth state is ignored.
                if (args.PropertyName == nameof(AuthStateService.SessionCookie))
                {
                    ApplySessionCookieHeader(authStateService.SessionCookie);
                }
            };
        }

        /// <summary>
        /// The session is sent in two headers at once: one in cookie form, "sid=&lt;value&gt;", and
        /// one holding the bare value. Both are removed first because Add on DefaultRequestHeaders
        /// appends another value instead of replacing the old one, so without the removal each new
        /// session would stack up. A null or empty sid only clears them, which is how signing out
        /// stops sending a session. Example: sid "abc" gives "sid=abc" in the first header and
        /// "abc" in the second.
        /// </summary>
        private void ApplySessionCookieHeader(string sid)
        {
            if (_httpClient.DefaultRequestHeaders.Contains(Constants.SessionHeaderValue))
            {
                _httpClient.DefaultRequestHeaders.Remove(Constants.SessionHeaderValue);
            }

            if (_httpClient.DefaultRequestHeaders.Contains(Constants.CustomSessionHeaderValue))
            {
                _httpClient.DefaultRequestHeaders.Remove(Constants.CustomSessionHeaderValue);
            }

            if (!string.IsNullOrEmpty(sid))
            {
                _httpClient.DefaultRequestHeaders.Add(Constants.SessionHeaderValue, $"sid={sid}");
                _httpClient.DefaultRequestHeaders.Add(Constants.CustomSessionHeaderValue, sid);
            }
        }

        /// <summary>
        /// The stream's headers are built from the sessionCookie argument rather than read back
        /// from the client's defaults, so the caller picks the session the stream opens with; an
        /// empty value sends only Accept, the fixed extra header and the API key.
        /// </summary>
        public void ConnectStream(string sessionCookie, Action<SseEvent> eventHandler)
        {
            var headers = new Dictionary<string, string>
            {
                { "Accept", "text/event-stream" },
                { "ngrok-skip-browser-warning", "69420" },
                { Constants.ApiKeyHeaderValue, Constants.ApiKeyValue }
            };

            if (!string.IsNullOrEmpty(sessionCookie))
            {
                headers[Constants.SessionHeaderValue] = $"sid={sessionCookie}";
                headers[Constants.CustomSessionHeaderValue] = sessionCookie;
            }

            _sseClient.Connect(SseStreamUrl, headers, "Stream", eventHandler, "StartupDiagnostics");
        }

        public void DisconnectStream() => _sseClient.Disconnect();

        /// <summary>
        /// Each credential is sent under two member names, username and usr, password and pwd, in
        /// one JSON body. This method leaves the session headers alone; they change only through
        /// SetToken or a SessionCookie change.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(string username, string password)
        {
            var payload = new StringContent(JsonSerializer.Serialize(new
            {
                username,
                usr = username,
                password,
                pwd = password
            }), System.Text.Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(Constants.LoginEndpointValue, payload);
            var raw = await response.Content.ReadAsStringAsync();
            // A refused login throws with the server's body as the message, so the caller can show
            // that text.
            if (!response.IsSuccessStatusCode)
                throw new Exception(raw);

            // The whole message object is the login result: Success, Message, Token and Profile.
            return ParseEnvelope<LoginResponse>(raw);
        }

        /// <summary>
        /// The response is not inspected, so a failing status passes silently; only a transport
        /// failure or timeout throws. The session headers are not cleared here.
        /// </summary>
        public async Task LogoutAsync()
        {
            await _httpClient.PostAsync(Constants.LogoutEndpointValue, new StringContent("{}", System.Text.Encoding.UTF8, "application/json"));
        }

        public async Task<UserProfile> GetCustomerProfileAsync()
        {
            var response = await _httpClient.GetAsync(Constants.CustomerProfileEndpointValue);
            return await HandleResponse<UserProfile>(response);
        }

        /// <summary>
        /// All five parameters are always sent; null search, partner or vendor become empty
        /// strings, while fromDate and toDate have no null guard and Uri.EscapeDataString throws on
        /// null. Example: search "a b" goes out as "search=a%20b".
        /// </summary>
        public async Task<List<OrderSummaryDto>> GetOrdersAsync(string fromDate, string toDate, string search = "", string vendor = "", string partner = "")
        {
            var url = Constants.OrdersEndpointValue +
                      $"?from_date={Uri.EscapeDataString(fromDate)}" +
                      $"&to_date={Uri.EscapeDataString(toDate)}" +
                      $"&search={Uri.EscapeDataString(search ?? "")}" +
                      $"&partner={Uri.EscapeDataString(partner ?? "")}" +
                      $"&vendor={Uri.EscapeDataString(vendor ?? "")}";
            var response = await _httpClient.GetAsync(url);
            return await HandleResponse<List<OrderSummaryDto>>(response);
        }

        /// <summary>
        /// Two reply shapes are accepted: a "message" object holding the summary fields plus an
        /// "items" array, or the same members at the top level. A "message" of any other kind, such
        /// as a string, falls through to the flat reading.
        /// </summary>
        public async Task<(OrderSummaryDto summary, List<OrderItemDto> items)> GetOrderDetailAsync(string orderId)
        {
            var url = Constants.OrderDetailEndpointValue + $"?order_id={Uri.EscapeDataString(orderId)}";
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync();
                throw new Exception(err);
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(responseContent);
            var root = doc.RootElement;

            JsonElement messageElement;
            if (root.TryGetProperty("message", out messageElement) && messageElement.ValueKind == JsonValueKind.Object)
            {
                // The summary is read from the same object that holds "items", so both come from
                // one element.
                var summary = JsonSerializer.Deserialize<OrderSummaryDto>(messageElement.GetRawText());
                var items = messageElement.TryGetProperty("items", out var itemsProp) 
                    ? JsonSerializer.Deserialize<List<OrderItemDto>>(itemsProp.GetRawText())
                    : new List<OrderItemDto>();
                return (summary, items);
            }

            // The flat reading deserializes the whole body as the summary; System.Text.Json skips
            // members that OrderSummaryDto does not map, so "items" and any other extra members do
            // no harm.
            var summaryFlat = JsonSerializer.Deserialize<OrderSummaryDto>(responseContent);
            var itemsFlat = new List<OrderItemDto>();
            if (root.TryGetProperty("items", out var flatItems))
            {
                itemsFlat = JsonSerializer.Deserialize<List<OrderItemDto>>(flatItems.GetRawText());
            }
            return (summaryFlat, itemsFlat);
        }

        public async Task<SalesOrderDetailDto> GetSalesOrderDetailAsync(string orderId)
        {
            var url = Constants.SalesOrderDetailEndpointValue + $"?order_id={Uri.EscapeDataString(orderId)}";
            var response = await _httpClient.GetAsync(url);
            return await HandleResponse<SalesOrderDetailDto>(response);
        }

        public async Task<List<VendorFilterDto>> GetVendorsAsync()
        {
            var response = await _httpClient.GetAsync(Constants.VendorsEndpointValue);
            return await HandleResponse<List<VendorFilterDto>>(response);
        }

        public async Task<BillingSummaryDto> GetBillingSummaryAsync(string fromDate, string toDate)
        {
            var url = Constants.BillingSummaryEndpointValue +
                      $"?from_date={Uri.EscapeDataString(fromDate)}&to_date={Uri.EscapeDataString(toDate)}";
            var response = await _httpClient.GetAsync(url);
            return await HandleResponse<BillingSummaryDto>(response);
        }

        /// <summary>
        /// Empty vendor and account type still go out as empty parameters, which is how
        /// OutstandingViewModel requests the unfiltered totals.
        /// </summary>
        public async Task<OutstandingTotalsDto> GetOutstandingTotalsAsync(string vendor = "", string accountType = "")
        {
            var url = Constants.VendorOutstandingTotalsEndpointValue +
                      $"?vendor={Uri.EscapeDataString(vendor ?? "")}&account_type={Uri.EscapeDataString(accountType ?? "")}";
            var response = await _httpClient.GetAsync(url);
            return await HandleResponse<OutstandingTotalsDto>(response);
        }

        public async Task<List<OutstandingDto>> GetOutstandingsAsync(string vendor = "", string accountType = "", string search = "")
        {
            var url = Constants.OutstandingsEndpointValue +
                      $"?vendor={Uri.EscapeDataString(vendor ?? "")}" +
                      $"&account_type={Uri.EscapeDataString(accountType ?? "")}" +
                      $"&search={Uri.EscapeDataString(search ?? "")}";
            var response = await _httpClient.GetAsync(url);
            return await HandleResponse<List<OutstandingDto>>(response);
        }

        /// <summary>
        /// Applies the session that sign-in returned to every later request.
        /// </summary>
        public void SetToken(string token) => ApplySessionCookieHeader(token);

        /// <summary>
        /// Flags go out as 1 or 0; null texts and dates go out as empty strings, which the server
        /// treats as no filter.
        /// </summary>
        public async Task<List<ItemDto>> GetItemsAsync(string search, string vendor, string manufacturer, bool saved, bool otc, bool inStock, string fromDate, string toDate, CancellationToken cancellationToken = default)
        {
            // Booleans become the literals 1 and 0, not true and false. Cancelling the token
            // aborts the request, including the body download that GetAsync buffers, and throws to
            // the caller.
            var url = Constants.ItemsEndpointValue +
                      $"?search={Uri.EscapeDataString(search ?? "")}" +
                      $"&vendor={Uri.EscapeDataString(vendor ?? "")}" +
                      $"&manufacturer={Uri.EscapeDataString(manufacturer ?? "")}" +
                      $"&saved={(saved ? 1 : 0)}&otc={(otc ? 1 : 0)}&in_stock={(inStock ? 1 : 0)}" +
                      $"&from_date={Uri.EscapeDataString(fromDate ?? "")}" +
                      $"&to_date={Uri.EscapeDataString(toDate ?? "")}";
            var response = await _httpClient.GetAsync(url, cancellationToken);
            return await HandleResponse<List<ItemDto>>(response);
        }

        public async Task<List<string>> GetManufacturersAsync()
        {
            var response = await _httpClient.GetAsync(Constants.ManufacturersEndpointValue);
            return await HandleResponse<List<string>>(response);
        }

        public async Task<List<ItemDto>> GetCartAsync()
        {
            var response = await _httpClient.GetAsync(Constants.CartEndpointValue);
            return await HandleResponse<List<ItemDto>>(response);
        }

        /// <summary>
        /// A quantity of 0 removes the item from the server cart.
        /// </summary>
        public async Task UpdateCartAsync(string cartKey, int qty)
        {
            // The reply is parsed into a dictionary only to check it: "message" must be a JSON
            // object, otherwise parsing throws, and the values are discarded.
            var response = await PostJsonAsync(Constants.UpdateCartEndpointValue, new UpdateCartRequest { Qty = qty, CartKey = cartKey });
            await HandleResponse<Dictionary<string, JsonElement>>(response);
        }

        public async Task ToggleSavedAsync(string cartKey)
        {
            // Same reply check as UpdateCartAsync: success needs a "message" object, whose
            // contents are thrown away.
            var response = await PostJsonAsync(Constants.ToggleSavedEndpointValue, new ToggleSavedRequest { CartKey = cartKey });
            await HandleResponse<Dictionary<string, JsonElement>>(response);
        }

        public async Task<PlaceOrderApiResult> PlaceOrderAsync(PlaceOrderRequest request)
        {
            var response = await PostJsonAsync(Constants.PlaceOrderEndpointValue, request);
            return await HandleResponse<PlaceOrderApiResult>(response);
        }

        /// <summary>
        /// Each ad's base64 image is written to the cache folder before the list is returned, so
        /// ImageSrc is ready to bind.
        /// </summary>
        public async Task<List<AdDto>> GetAdsAsync()
        {
            var response = await _httpClient.GetAsync(Constants.AdsEndpointValue);
            var ads = await HandleResponse<List<AdDto>>(response);
            // Images are processed one after another before returning; an exception from any ad
            // escapes, and the whole list is lost to the caller.
            foreach (var ad in ads)
                ad.ProcessImage();
            return ads;
        }

        public async Task<List<HelpdeskTicketDto>> GetTicketsAsync(string status, string fromDate, string toDate)
        {
            // The same endpoint serves this GET list and the POST in SubmitTicketAsync.
            var url = Constants.TicketsEndpointValue +
                      $"?status={Uri.EscapeDataString(status ?? "")}" +
                      $"&from_date={Uri.EscapeDataString(fromDate ?? "")}" +
                      $"&to_date={Uri.EscapeDataString(toDate ?? "")}";
            var response = await _httpClient.GetAsync(url);
            return await HandleResponse<List<HelpdeskTicketDto>>(response);
        }

        /// <summary>
        /// A refused ticket, or a failed call, gives success false with the server's or the
        /// exception's text as the error.
        /// </summary>
        public async Task<(bool success, string ticketNo, string error)> SubmitTicketAsync(HelpdeskTicketDto ticket)
        {
            try
            {
                var response = await PostJsonAsync(Constants.TicketsEndpointValue, ticket);
                var raw = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    return (false, "", raw);
                // The ticket number is read from the "message" object through HelpdeskTicketDto; a
                // reply without a valid envelope throws inside the try and comes back as success
                // false with that exception's text.
                return (true, ParseEnvelope<HelpdeskTicketDto>(raw).TicketNo, "");
            }
            catch (Exception ex)
            {
                return (false, "", ex.Message);
            }
        }

        /// <summary>
        /// The server hands each notification to this user once.
        /// </summary>
        public async Task<List<NotificationDto>> GetNotificationsAsync()
        {
            var response = await _httpClient.GetAsync(Constants.NotificationsEndpointValue);
            return await HandleResponse<List<NotificationDto>>(response);
        }

        /// <summary>
        /// Serializes with default JsonSerializer options and returns the response unchecked,
        /// leaving status handling to each caller.
        /// </summary>
        private Task<HttpResponseMessage> PostJsonAsync(string url, object body) =>
            _httpClient.PostAsync(url, new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json"));

        public async Task<(string message, bool sessionAlive)> PingSessionAsync()
        {
            try
            {
                // Adding the current tick count makes each ping URL unique, so no cache can answer
                // with an earlier result.
                var response = await _httpClient.GetAsync(Constants.PingEndpointValue + "?v=" + DateTime.Now.Ticks);
                if (!response.IsSuccessStatusCode)
                    return ("Session Gone", false);
                // Any exception in here, whether a timeout, bad JSON or a blank status text, lands
                // in the catch and also reports "Session Gone".
                var parsed = await ParseSimpleEnvelopeStringAsync(response);
                // The server's session flag must be true, and the text must hold neither "Invalid
                // API Key" nor "Required", in any case.
                var sessionAlive = parsed.SessionAlive &&
                                   !parsed.Message.Contains("Invalid API Key", StringComparison.OrdinalIgnoreCase) &&
                                   !parsed.Message.Contains("Required", StringComparison.OrdinalIgnoreCase);
                return (parsed.Message, sessionAlive);
            }
            catch
            {
                return ("Session Gone", false);
            }
        }

        /// <summary>
        /// The body is read before the status is checked, so on failure the server's own text
        /// becomes the exception message that view models show in their alerts.
        /// </summary>
        private async Task<T> HandleResponse<T>(HttpResponseMessage response)
        {
            var raw = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(raw);
            }

            return ParseEnvelope<T>(raw);
        }

        /// <summary>
        /// Every payload must sit under a "message" object or array (list endpoints); a missing
        /// message, or one of any other kind, throws. When preferredKey exists inside a message
        /// object, that member is read; otherwise the whole message is. A JSON null result throws.
        /// </summary>
        private static T ParseEnvelope<T>(string raw, string? preferredKey = null)
        {
            using var doc = JsonDocument.Parse(raw);
            if (!doc.RootElement.TryGetProperty("message", out var messageElement) ||
                (messageElement.ValueKind != JsonValueKind.Object && messageElement.ValueKind != JsonValueKind.Array))
                throw new Exception("Invalid API response envelope.");

            var payload = messageElement;
            if (preferredKey is not null && messageElement.ValueKind == JsonValueKind.Object &&
                messageElement.TryGetProperty(preferredKey, out var preferredElement))
                payload = preferredElement;

            // GetRawText copies the payload out as text, so the result does not depend on doc,
            // which is disposed when this method returns.
            var result = JsonSerializer.Deserialize<T>(payload.GetRawText());
            if (result is null)
                throw new Exception("API returned an empty response.");
            return result;
        }

        /// <summary>
        /// Expects {"message": {"message": "&lt;text&gt;", "session_alive": true}}. When "message"
        /// is missing or not an object, it returns a fixed text with the session flag true; a
        /// missing, non-string or blank inner text throws. Only the JSON literal true counts as
        /// alive, so "true" as a string or 1 reads as false. Example: {"message": {"message": " OK
        /// ", "session_alive": true}} gives ("OK", true), and PingSessionAsync then keeps it alive,
        /// since "OK" holds neither blocked phrase.
        /// </summary>
        private static async Task<(string Message, bool SessionAlive)> ParseSimpleEnvelopeStringAsync(HttpResponseMessage response)
        {
            var raw = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode) throw new Exception(raw);

            using var doc = JsonDocument.Parse(raw);
            if (!doc.RootElement.TryGetProperty("message", out var messageElement) ||
                messageElement.ValueKind != JsonValueKind.Object)
            {
                return ("API returned an unexpected envelope.", true);
            }

            var message = messageElement.TryGetProperty("message", out var m) && m.ValueKind == JsonValueKind.String
                ? m.GetString()
                : null;
            if (string.IsNullOrWhiteSpace(message)) throw new Exception("API returned an invalid status response.");
            
            var sessionAlive = messageElement.TryGetProperty("session_alive", out var sa) && sa.ValueKind == JsonValueKind.True;
            
            return (message.Trim(), sessionAlive);
        }
    }
}
