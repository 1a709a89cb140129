/*
 * Base for entity models, giving each one an integer Id.
 */
namespace RennoVik.SSO.Data.Abstracts
{
    public abstract class BaseEntityModel
    {
        public int Id { get; set; }
    }
}
