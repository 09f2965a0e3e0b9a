/*
 * Talks over HTTP to a plugin server on localhost: it posts haptic pattern triggers to /trigger
 * and reads /status to learn whether the plugin is reachable. A timer polls /status every five
 * seconds through IsPluginAvailableAsync. Each call feeds UpdateConnectionState, which keeps the
 * shared _isConnected flag and raises ConnectionStateChanged only on transitions. Dispose stops
 * the polling timer and then releases the HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IxraTix.Core.Interfaces;

namespace IxraTix.IPC
{
    public class HapticHttpClient : IHapticClient, IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;
        private readonly Timer _connectionCheckTimer;
        private readonly object _stateLock = new();
        private bool _isConnected;
        private bool _disposed;

        public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;
        public bool IsConnected => _isConnected;

        public HapticHttpClient(int port = 47474)
        {
            _baseUrl = $"http://localhost:{port}";
            // The two-second timeout turns an unresponsive server into an exception, which each
            // caller catches and reports as disconnected.
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(2)
            };

            // Created last so that _baseUrl and _httpClient are already assigned when the first
            // callback runs, which is due at once (due time 0) and then every 5000 ms.
            _connectionCheckTimer = new Timer(CheckConnectionAsync, null, 0, 5000);
        }

        public async Task<bool> TriggerHapticAsync(string patternName)
        {
            try
            {
                // Sends a JSON body of the form {"pattern": name}.
                var content = JsonContent.Create(new { pattern = patternName });
                var response = await _httpClient.PostAsync($"{_baseUrl}/trigger", content);
                // A non-success status returns false without touching the connection state; only a
                // thrown exception marks the plugin disconnected.
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                UpdateConnectionState(false, "Failed to trigger haptic");
                return false;
            }
        }

        public async Task<bool> IsPluginAvailableAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync($"{_baseUrl}/status");
                var isAvailable = response.IsSuccessStatusCode;
                UpdateConnectionState(isAvailable);
                return isAvailable;
            }
            catch
            {
                UpdateConnectionState(false, "Plugin not available");
                return false;
            }
        }

        public async Task<PluginStatus?> GetPluginStatusAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync($"{_baseUrl}/status");
                // A non-success response returns null and leaves the connection state as it was.
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Matching is case-insensitive, so "isConnected" or "IsConnected" in the
                    // server's JSON both fill the same property; malformed JSON throws into the
                    // catch and counts as disconnected.
                    var status = JsonSerializer.Deserialize<PluginStatus>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    UpdateConnectionState(true);
                    return status;
                }
                return null;
            }
            catch
            {
                UpdateConnectionState(false, "Failed to get plugin status");
                return null;
            }
        }

        /// <summary>
        /// The signature matches TimerCallback, so the timer invokes this on a thread-pool thread.
        /// </summary>
        private async void CheckConnectionAsync(object? state)
        {
            try
            {
                await IsPluginAvailableAsync();
            }
            catch (Exception)
            {
                // Silently handle connection check failures
                // Already handled in IsPluginAvailableAsync
            }
        }

        private void UpdateConnectionState(bool isConnected, string? errorMessage = null)
        {
            // The event fires only on a change of state, and _isConnected starts false, so a
            // failure before the first success raises nothing. The lock keeps the timer and the
            // callers' checks, sets and events in one order.
            lock (_stateLock)
            {
                if (_isConnected != isConnected)
                {
                    _isConnected = isConnected;
                    ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs
                    {
                        IsConnected = isConnected,
                        ErrorMessage = errorMessage
                    });
                }
            }
        }

        public void Dispose()
        {
            // The flag makes a second Dispose call do nothing.
            if (!_disposed)
            {
                _connectionCheckTimer.Dispose();
                _httpClient.Dispose();
                _disposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}
