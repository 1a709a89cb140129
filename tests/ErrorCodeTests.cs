/*
 * Checks how exception names map to PlatformErrors values and descriptions, and that
 * CoreException.Throw carries its error and message.
 */
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.Exceptions.Extensions;

namespace Tests;

public class ErrorCodeTests
{
    [Fact]
    public void Exception_names_map_to_platform_errors_and_their_descriptions()
    {
        Assert.Equal(PlatformErrors.InvalidToken, GetStatus.GetPlatformErrors("InvalidTokenException"));
        // An unknown exception name falls back to GeneralError.
        Assert.Equal(PlatformErrors.GeneralError, GetStatus.GetPlatformErrors("NoSuchException"));
        Assert.Equal("Token is invalid.", PlatformErrorDescription.GetError(PlatformErrors.InvalidToken));
        // NotFound has no written description, and its enum name comes back instead.
        Assert.Equal("NotFound", PlatformErrorDescription.GetError(PlatformErrors.NotFound));

        // Throw raises the exception itself, so the test catches it to inspect Error and Message.
        var error = Assert.Throws<CoreException>(() => CoreException.Throw(PlatformErrors.CacheLockFailed, "busy"));
        Assert.Equal((PlatformErrors.CacheLockFailed, "busy"), (error.Error, error.Message));
    }
}
