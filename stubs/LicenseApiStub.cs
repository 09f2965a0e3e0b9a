// Stand-in for the license API at LICENSE_API_URL, which LicenseService calls. It always refuses:
// the trial is over, no trial is registered and no key is ever activated, transferred or
// deactivated. It never answers machine_not_found, which would make the client register again.
namespace IxraTix.Stubs;

public class LicenseApiStub
{
    public WebApplication Build(string url)
    {
        var app = StubHost.Create(url);
        app.MapPost("/validate-session", () => Answer("validate-session", new { success = true, status = "trial_expired" }));
        app.MapPost("/register-trial", () => Answer("register-trial", new { success = false, error = "trial_not_available" }));
        app.MapPost("/activate-license", () => Answer("activate-license", new { success = false, error = "invalid_key" }, StatusCodes.Status403Forbidden));
        app.MapPost("/transfer-license", () => Answer("transfer-license", new { success = false, error = "transfer_not_allowed" }));
        app.MapPost("/deactivate-license", () => Answer("deactivate-license", new { success = false, error = "no_active_license" }));
        return app;
    }

    private static IResult Answer(string endpoint, object body, int statusCode = StatusCodes.Status200OK)
    {
        Console.WriteLine($"license: POST /{endpoint} -> {statusCode} refused");
        return Results.Json(body, statusCode: statusCode);
    }
}
