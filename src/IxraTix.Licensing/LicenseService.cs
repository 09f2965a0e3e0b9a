/*
 * Decides whether this machine may use haptic features by asking a remote licensing API, and falls
 * back to an encrypted local cache when the API cannot be reached or answers with a failure.
 * InitializeAsync registers a trial and then validates the session; the heartbeat timer and
 * TriggerRevalidation repeat that validation later. Every request goes through PostSignedAsync,
 * which posts JSON and, when a secret is set, adds an HMAC-SHA256 signature of the exact body.
 * Successful validation, activation and transfer write the cache, and HandleServerFailure reads it
 * to choose between Offline and TrialExpired. State lives in private fields behind read-only
 * properties, and StateChanged is raised by comparing against a state captured at the start of a
 * call.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using IxraTix.Core.Configuration;
using IxraTix.Core.Interfaces;
using IxraTix.Core.Models;

namespace IxraTix.Licensing;

/// <summary>
/// Holds one machine's license state in memory for the life of the instance; callers read it
/// through the properties and react to StateChanged rather than polling.
/// </summary>
public class LicenseService : ILicenseService
{
    private readonly HttpClient _httpClient;
    private readonly string _apiUrl;
    private readonly string _machineId;
    private readonly string _machineFriendlyName;
    private readonly string _licenseCachePath;
    private readonly string _hmacSecret;
    /// <summary>
    /// A cached Licensed or TrialActive result can stand in for the server only while its
    /// LastValidatedAt is younger than this.
    /// </summary>
    private const int CACHE_GRACE_HOURS = 120; // 5 days
    private const int HEARTBEAT_INTERVAL_HOURS = 4;
    /// <summary>
    /// Compared against the in-memory counter, which starts at zero for each instance; a value of 2
    /// means only the first failure in a row can yield Offline.
    /// </summary>
    private const int MAX_CONSECUTIVE_FAILURES = 2;

    /// <summary>
    /// Starts as Unknown, so IsHapticAllowed is false until a validation, registration or
    /// activation sets a state.
    /// </summary>
    private LicenseState _currentState = LicenseState.Unknown;
    private int _trialDaysRemaining = 0;
    private string? _conflictingMachineName;
    private string? _activeLicenseKey;
    private Timer? _heartbeatTimer;
    private int _consecutiveFailures = 0;

    public event EventHandler<LicenseStateChangedEventArgs>? StateChanged;

    public LicenseState CurrentState => _currentState;
    public int TrialDaysRemaining => _trialDaysRemaining;
    public string? ConflictingMachineName => _conflictingMachineName;
    public string? ActiveLicenseKey => _activeLicenseKey;
    public string? LastError { get; private set; }

    /// <summary>
    /// Offline is allowed so that a cached license or trial keeps working while the grace window
    /// and failure limit still hold.
    /// </summary>
    public bool IsHapticAllowed => _currentState switch
    {
        LicenseState.Licensed => true,
        LicenseState.TrialActive => true,
        LicenseState.Offline => true,
        _ => false
    };

    /// <summary>
    /// The cache directory is created up front; Directory.CreateDirectory does nothing if it
    /// already exists, so repeated construction is harmless.
    /// </summary>
    public LicenseService(AppSettings settings, string machineId, string machineFriendlyName)
    {
        _apiUrl = settings.LicenseApiUrl;
        _machineId = machineId;
        _machineFriendlyName = machineFriendlyName;
        _hmacSecret = settings.ClientHmacSecret;

        // When this timeout expires, SendAsync throws TaskCanceledException; ActivateAsync maps
        // that to its timeout message, and the other calls fall into their general catch blocks.
        _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        // Cache path in AppData
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var cacheDir = Path.Combine(appData, "IxraTix");
        Directory.CreateDirectory(cacheDir);
        _licenseCachePath = Path.Combine(cacheDir, "license_cache.json");
    }

    /// <summary>
    /// Returns false, so each branch guarded by this check is skipped and the network path runs.
    /// </summary>
    private static bool IsLocalMode()
    {
        return false;
    }

    public async Task InitializeAsync()
    {
        if (IsLocalMode())
        {
            // Skip all licensing checks for local mode
            _currentState = LicenseState.Licensed;
            System.Console.WriteLine("Running in LOCAL MODE - License checks disabled");
            return;
        }

        // Registration runs first so the server has a record of the machine; its result is then
        // overwritten by the validation that follows.
        await RegisterTrialAsync();
        await ValidateSessionAsync();
    }

    public async Task<LicenseState> ValidateSessionAsync()
    {
        if (IsLocalMode())
        {
            return LicenseState.Licensed;
        }

        // Captured before any request so NotifyStateChanged can tell whether this call moved the
        // state.
        var previousState = _currentState;

        try
        {
            var request = new { machine_id = _machineId };
            // The HTTP status code is not checked here; the body is parsed either way, and a
            // non-JSON body throws into the catch below.
            var response = await PostSignedAsync($"{_apiUrl}/validate-session", request);
            var result = JsonSerializer.Deserialize<ValidateSessionResponse>(
                await response.Content.ReadAsStringAsync(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A null result (body "null") or Success false both take the else branch.
            if (result?.Success == true)
            {
                _consecutiveFailures = 0;

                switch (result.Status)
                {
                    case "licensed":
                        _currentState = LicenseState.Licensed;
                        _activeLicenseKey = result.LicenseKey;
                        break;
                    case "trial_active":
                        _currentState = LicenseState.TrialActive;
                        // A missing days_remaining is read as 0 days.
                        _trialDaysRemaining = result.DaysRemaining ?? 0;
                        break;
                    case "trial_expired":
                        _currentState = LicenseState.TrialExpired;
                        _trialDaysRemaining = 0;
                        break;
                    // An unrecognised status becomes Unknown, which disallows haptics, and is
                    // still written to the cache below.
                    default:
                        _currentState = LicenseState.Unknown;
                        break;
                }

                // Writing LastValidatedAt as now restarts the grace window, and
                // ConsecutiveFailures returns to 0.
                SaveCache(new LicenseCache
                {
                    MachineId = _machineId,
                    CachedStatus = _currentState,
                    LastValidatedAt = DateTime.UtcNow,
                    TrialDaysRemaining = _trialDaysRemaining,
                    LicenseKey = _activeLicenseKey,
                    ConsecutiveFailures = 0
                });
            }
            else
            {
                // For an unknown machine, the service registers it and runs validation again; the
                // inner call notifies and returns its own result, so this call's notification is
                // skipped.
                if (result?.Error == "machine_not_found")
                {
                    await RegisterTrialAsync();
                    return await ValidateSessionAsync();
                }
                HandleServerFailure();
            }
        }
        catch (Exception)
        {
            // Any exception, whether a network error, a timeout or malformed JSON, goes to the
            // same cache fallback.
            HandleServerFailure();
        }

        NotifyStateChanged(previousState);
        return _currentState;
    }

    /// <summary>
    /// Falls back to the cache after the server failed to confirm the session, and bumps the
    /// failure counter first so this failure is counted.
    /// </summary>
    private void HandleServerFailure()
    {
        var cache = LoadCache();
        _consecutiveFailures++;

        if (cache != null)
        {
            // A cached TrialExpired or Unknown state is restored as it is, with no grace period,
            // because only a positive status earns offline use.
            if (cache.CachedStatus is not (LicenseState.Licensed or LicenseState.TrialActive))
            {
                _currentState = cache.CachedStatus;
                cache.ConsecutiveFailures = _consecutiveFailures;
                SaveCache(cache);
                return;
            }

            // Example: last validated 100 hours ago. On the first failure the counter is 1 and 100
            // < 120, so the state is Offline. On the second failure the counter is 2, so the state
            // is TrialExpired even though the window is still open. At 130 hours even the first
            // failure yields TrialExpired.
            var hoursSinceLastValidation = (DateTime.UtcNow - cache.LastValidatedAt).TotalHours;

            if (hoursSinceLastValidation < CACHE_GRACE_HOURS && _consecutiveFailures < MAX_CONSECUTIVE_FAILURES)
            {
                _currentState = LicenseState.Offline;
                _trialDaysRemaining = cache.TrialDaysRemaining;
                _activeLicenseKey = cache.LicenseKey;
            }
            else
            {
                _currentState = LicenseState.TrialExpired;
            }

            // The cache keeps its original CachedStatus and LastValidatedAt, so repeated failures
            // never extend the grace window.
            cache.ConsecutiveFailures = _consecutiveFailures;
            SaveCache(cache);
        }
        else
        {
            // No cache file, or one that LoadCache could not decrypt or parse, means no proof of a
            // license, so the state is TrialExpired.
            _currentState = LicenseState.TrialExpired;
        }
    }

    /// <summary>
    /// Sets state directly from the server's answer without caching or raising StateChanged; any
    /// exception leaves the previous state untouched.
    /// </summary>
    private async Task RegisterTrialAsync()
    {
        try
        {
            var request = new { machine_id = _machineId, machine_friendly_name = _machineFriendlyName };
            var response = await PostSignedAsync($"{_apiUrl}/register-trial", request);
            var result = JsonSerializer.Deserialize<RegisterTrialResponse>(
                await response.Content.ReadAsStringAsync(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            if (result?.Success == true)
            {
                // If days_remaining is absent, 7 is assumed, which makes a missing value count as
                // an active trial.
                _trialDaysRemaining = result.DaysRemaining ?? 7;

                // A licensed status wins regardless of the day count; otherwise a day count of 0
                // or less means the trial has expired.
                if (result.Status == "licensed")
                {
                    _currentState = LicenseState.Licensed;
                }
                else if (_trialDaysRemaining > 0)
                {
                    _currentState = LicenseState.TrialActive;
                }
                else
                {
                    _currentState = LicenseState.TrialExpired;
                }
            }
        }
        catch (Exception)
        {
            // Continue with cached state
        }
    }

    public async Task<ActivationResult> ActivateAsync(string licenseKey)
    {
        // A null key becomes empty and then fails the format check without a network call.
        var key = licenseKey?.Trim() ?? string.Empty;
        // Matching is case-sensitive and the key is trimmed first, so surrounding spaces pass but
        // lowercase letters fail.
        if (!_licenseKeyRegex.IsMatch(key))
        {
            return new ActivationResult
            {
                Success = false,
                Error = "Invalid license key format. Expected: GHPTC-XXXX-XXXX-XXXX-XXXX"
            };
        }

        try
        {
            var request = new
            {
                license_key = key,
                machine_id = _machineId
            };

            var response = await PostSignedAsync($"{_apiUrl}/activate-license", request);
            var responseJson = await response.Content.ReadAsStringAsync();

            // Error statuses are handled apart from success because their bodies may not be JSON
            // at all.
            if (!response.IsSuccessStatusCode)
            {
                // Server returned error status (400, 403, 500, etc.)
                // Try to parse error as JSON first
                try
                {
                    var errorJson = JsonSerializer.Deserialize<ActivateLicenseResponse>(
                        responseJson,
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    // The conflicting machine name is stored for the ConflictingMachineName
                    // property, while the license state is left as it was.
                    if (errorJson?.Error == "bound_to_other_machine")
                    {
                        _conflictingMachineName = errorJson.MachineFriendlyName;
                        return new ActivationResult
                        {
                            Success = false,
                            Error = "bound_to_other_machine",
                            ConflictingMachineName = errorJson.MachineFriendlyName
                        };
                    }

                    // Known codes become friendly text; any other code is passed through raw, and
                    // a missing one falls back to the HTTP status.
                    var errorMsg = errorJson?.Error switch
                    {
                        "invalid_key" => "Invalid license key. Please check and try again.",
                        "key_revoked" => "This license key has been revoked.",
                        _ => errorJson?.Error ?? $"Server error: {response.StatusCode}"
                    };

                    return new ActivationResult { Success = false, Error = errorMsg };
                }
                catch
                {
                    // JSON parsing failed - server returned non-JSON error (500 Internal Server Error, etc.)
                    return new ActivationResult
                    {
                        Success = false,
                        Error = $"Server error: {response.StatusCode}"
                    };
                }
            }

            // Server returned success status (200)
            var result = JsonSerializer.Deserialize<ActivateLicenseResponse>(
                responseJson,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A successful activation sets Licensed at once and caches it, so a later offline
            // start can use the grace window.
            if (result?.Success == true)
            {
                var previousState = _currentState;
                _currentState = LicenseState.Licensed;
                _activeLicenseKey = key;
                _conflictingMachineName = null;
                SaveCache(new LicenseCache
                {
                    MachineId = _machineId,
                    CachedStatus = LicenseState.Licensed,
                    LastValidatedAt = DateTime.UtcNow,
                    LicenseKey = key,
                    ConsecutiveFailures = 0
                });

                NotifyStateChanged(previousState);

                return new ActivationResult { Success = true };
            }
            else if (result?.Error == "bound_to_other_machine")
            {
                _conflictingMachineName = result.MachineFriendlyName;
                return new ActivationResult
                {
                    Success = false,
                    Error = "bound_to_other_machine",
                    ConflictingMachineName = result.MachineFriendlyName
                };
            }
            else
            {
                var errorMsg = result?.Error switch
                {
                    "invalid_key" => "Invalid license key. Please check and try again.",
                    "key_revoked" => "This license key has been revoked.",
                    "bound_to_other_machine" => "This license is already activated on another machine.",
                    _ => result?.Error ?? "Activation failed. Please try again."
                };

                return new ActivationResult { Success = false, Error = errorMsg };
            }
        }
        catch (HttpRequestException)
        {
            // Raised for connection failures such as DNS or refused connections before any
            // response arrives.
            return new ActivationResult
            {
                Success = false,
                Error = "Network error. Please check your internet connection."
            };
        }
        catch (TaskCanceledException)
        {
            // Must come before the general catch, because TaskCanceledException is also an
            // Exception.
            return new ActivationResult
            {
                Success = false,
                Error = "Request timed out. Please try again."
            };
        }
        catch (Exception)
        {
            return new ActivationResult
            {
                Success = false,
                Error = "An unexpected error occurred. Please try again."
            };
        }
    }

    /// <summary>
    /// Unlike ActivateAsync, the key is neither trimmed nor format-checked here, and any
    /// exception's message is returned as the error text.
    /// </summary>
    public async Task<TransferResult> TransferLicenseAsync(string licenseKey)
    {
        try
        {
            var request = new
            {
                license_key = licenseKey,
                machine_id = _machineId
            };

            var response = await PostSignedAsync($"{_apiUrl}/transfer-license", request);
            var result = JsonSerializer.Deserialize<TransferLicenseResponse>(
                await response.Content.ReadAsStringAsync(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            if (result?.Success == true)
            {
                var previousState = _currentState;
                _currentState = LicenseState.Licensed;
                _activeLicenseKey = licenseKey;
                _conflictingMachineName = null;
                SaveCache(new LicenseCache
                {
                    MachineId = _machineId,
                    CachedStatus = LicenseState.Licensed,
                    LastValidatedAt = DateTime.UtcNow,
                    LicenseKey = licenseKey,
                    ConsecutiveFailures = 0
                });

                NotifyStateChanged(previousState);

                return new TransferResult
                {
                    Success = true,
                    TransfersRemaining = result.TransfersRemaining ?? 0
                };
            }
            else
            {
                return new TransferResult
                {
                    Success = false,
                    Error = result?.Error ?? "Unknown error"
                };
            }
        }
        catch (Exception ex)
        {
            return new TransferResult
            {
                Success = false,
                Error = ex.Message
            };
        }
    }

    /// <summary>
    /// Without an active key there is nothing to release, so this returns false with no request
    /// made.
    /// </summary>
    public async Task<bool> DeactivateAsync()
    {
        if (string.IsNullOrEmpty(_activeLicenseKey))
            return false;

        try
        {
            var request = new
            {
                license_key = _activeLicenseKey,
                machine_id = _machineId
            };

            var response = await PostSignedAsync($"{_apiUrl}/deactivate-license", request);
            var result = JsonSerializer.Deserialize<ApiResponse>(
                await response.Content.ReadAsStringAsync(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            if (result?.Success == true)
            {
                var previousState = _currentState;
                // The key is cleared before revalidation, so the server's answer rather than the
                // old key decides the new state.
                _activeLicenseKey = null;
                await ValidateSessionAsync();
                NotifyStateChanged(previousState);
                return true;
            }
            else
            {
                // The server's human-readable message is preferred over its error code.
                LastError = result?.Message ?? result?.Error ?? "Unknown error";
                return false;
            }
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// The first tick comes one interval after starting, not immediately; disposing the old timer
    /// first keeps repeated calls from stacking timers.
    /// </summary>
    public void StartHeartbeat()
    {
        if (IsLocalMode())
        {
            return;
        }

        _heartbeatTimer?.Dispose();
        _heartbeatTimer = new Timer(async _ =>
        {
            await ValidateSessionAsync();
        }, null, TimeSpan.FromHours(HEARTBEAT_INTERVAL_HOURS), TimeSpan.FromHours(HEARTBEAT_INTERVAL_HOURS));
    }

    public void StopHeartbeat()
    {
        _heartbeatTimer?.Dispose();
        _heartbeatTimer = null;
    }

    /// <summary>
    /// Fire-and-forget: the returned task is discarded, so the outcome is seen only through
    /// StateChanged and the properties.
    /// </summary>
    public void TriggerRevalidation()
    {
        if (IsLocalMode())
        {
            return;
        }

        _ = ValidateSessionAsync();
    }

    /// <summary>
    /// The signature is computed over the exact JSON string that is sent, so the receiver must hash
    /// the raw body bytes, not a re-serialized copy. The hex digest is lowercased after the
    /// "sha256=" prefix.
    /// </summary>
    private async Task<HttpResponseMessage> PostSignedAsync<T>(string url, T body)
    {
        var json = JsonSerializer.Serialize(body);
        var content = new StringContent(json, Encoding.UTF8, "application/json");
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };

        // With an empty or null secret, the request goes out unsigned.
        if (!string.IsNullOrEmpty(_hmacSecret))
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_hmacSecret));
            var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(json));
            request.Headers.Add("X-IxraTix-Signature", "sha256=" + Convert.ToHexString(hash).ToLowerInvariant());
        }

        return await _httpClient.SendAsync(request);
    }

    /// <summary>
    /// DPAPI with CurrentUser scope means only the same Windows user can decrypt the file; a
    /// missing, unreadable or corrupt file is reported as null, the same as no cache.
    /// </summary>
    private LicenseCache? LoadCache()
    {
        if (!File.Exists(_licenseCachePath))
            return null;

        try
        {
            var encryptedBytes = File.ReadAllBytes(_licenseCachePath);
            var decryptedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
            var json = Encoding.UTF8.GetString(decryptedBytes);
            return JsonSerializer.Deserialize<LicenseCache>(json);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Overwrites the whole file each time; failures to encrypt or write are swallowed, so callers
    /// never learn whether the cache was saved.
    /// </summary>
    private void SaveCache(LicenseCache cache)
    {
        try
        {
            var json = JsonSerializer.Serialize(cache, new JsonSerializerOptions { WriteIndented = true });
            var rawBytes = Encoding.UTF8.GetBytes(json);
            var encryptedBytes = ProtectedData.Protect(rawBytes, null, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(_licenseCachePath, encryptedBytes);
        }
        catch (Exception)
        {
            // Non-critical — cache will be re-created on next validation
        }
    }

    /// <summary>
    /// Raises the event only when the state differs from the captured one, so unchanged validations
    /// stay silent.
    /// </summary>
    private void NotifyStateChanged(LicenseState previousState)
    {
        if (previousState != _currentState)
        {
            StateChanged?.Invoke(this, new LicenseStateChangedEventArgs
            {
                PreviousState = previousState,
                NewState = _currentState
            });
        }
    }

    /// <summary>
    /// Anchored at both ends, so a key with extra text fails; for example GHPTC-AB12-CD34-EF56-GH78
    /// matches.
    /// </summary>
    private static readonly Regex _licenseKeyRegex = new(
        @"^GHPTC-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$",
        RegexOptions.Compiled);

    /// <summary>
    /// Has no JsonPropertyName attributes and relies on the case-insensitive options in
    /// DeactivateAsync to match lowercase JSON fields.
    /// </summary>
    private class ApiResponse
    {
        public bool Success { get; set; }
        public string? Error { get; set; }
        public string? Message { get; set; }
    }

    /// <summary>
    /// Snake_case names from the server are mapped through attributes; absent fields deserialize as
    /// null or false.
    /// </summary>
    private class ValidateSessionResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("days_remaining")]
        public int? DaysRemaining { get; set; }

        [JsonPropertyName("license_key")]
        public string? LicenseKey { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }
    }

    private class RegisterTrialResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("trial_start")]
        public string? TrialStart { get; set; }

        [JsonPropertyName("days_remaining")]
        public int? DaysRemaining { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }
    }

    /// <summary>
    /// Used for both error and success bodies in ActivateAsync, so all its fields must tolerate
    /// being absent.
    /// </summary>
    private class ActivateLicenseResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }

        [JsonPropertyName("machine_friendly_name")]
        public string? MachineFriendlyName { get; set; }

        [JsonPropertyName("already_activated")]
        public bool AlreadyActivated { get; set; }
    }

    private class TransferLicenseResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }

        [JsonPropertyName("transfers_remaining")]
        public int? TransfersRemaining { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }
    }
}
