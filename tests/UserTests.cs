/*
 * Checks that PasswordGenerator raises a length below six to six and includes upper, lower and
 * digit characters, and that the special flag adds a listed symbol.
 */
using RennoVik.SSO.Utils.User;

namespace Tests;

public class UserTests
{
    [Fact]
    public void Passwords_have_every_required_kind_and_at_least_six_characters()
    {
        var shortOne = PasswordGenerator.GeneratePassword(2);
        var withSpecials = PasswordGenerator.GeneratePassword(12, true);

        Assert.Equal(6, shortOne.Length);
        Assert.Contains(shortOne, char.IsUpper);
        Assert.Contains(shortOne, char.IsLower);
        Assert.Contains(shortOne, char.IsDigit);
        Assert.Equal(12, withSpecials.Length);
        Assert.Contains(withSpecials, c => "!@#$%^&*()-+=~.".Contains(c));
        // User names join both parts with no separator.
        Assert.Equal("u1org", BoxingUserName.GetUserName("u1", "org"));
    }
}
