namespace Valbeto.Registration.Products
{
    /// <summary>
    /// Represents a generic product that does not have to be licensed.
    /// </summary>
    public sealed class GenericLicense : License
    {
        /// <summary>
        /// Returning null gives this product no base licence.
        /// </summary>
        internal override License CreateBaseLicense()
        {
            return null;
        }
    }
}
