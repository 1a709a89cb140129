/*
 * Runs DataAnnotations validation on an Order to show that RequiredIf demands Address only when
 * Delivery is Courier.
 */
using RennoVik.SSO.Utils.CustomValidationAttributes;
using System.ComponentModel.DataAnnotations;

namespace Tests;

public class ValidationTests
{
    public enum Delivery { Pickup, Courier }

    public class Order
    {
        public Delivery Delivery { get; set; }

        [RequiredIf(nameof(Delivery), "Courier")]
        public string Address { get; set; }

        /// <summary>
        /// Note's condition names a property Order lacks, yet every passing case stays valid.
        /// </summary>
        [RequiredIf("Missing", "x")]
        public string Note { get; set; }
    }

    /// <summary>
    /// Passing true checks every attribute, not only Required, so RequiredIf is evaluated.
    /// </summary>
    private static bool Valid(Order order) => Validator.TryValidateObject(order, new ValidationContext(order), new List<ValidationResult>(), true);

    [Fact]
    public void RequiredIf_applies_only_when_the_other_property_matches()
    {
        Assert.False(Valid(new Order { Delivery = Delivery.Courier }));
        Assert.True(Valid(new Order { Delivery = Delivery.Courier, Address = "Main st" }));
        Assert.True(Valid(new Order { Delivery = Delivery.Pickup }));
    }
}
