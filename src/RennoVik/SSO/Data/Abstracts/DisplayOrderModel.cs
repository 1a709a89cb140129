/*
 * Entity base that adds an integer DisplayOrder to the inherited Id.
 */
namespace RennoVik.SSO.Data.Abstracts
{
    public abstract class DisplayOrderModel : BaseEntityModel
    {
        public int DisplayOrder { get; set; }
    }
}
