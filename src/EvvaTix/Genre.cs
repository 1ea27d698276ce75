/*
 * Enumerates four forms of address with implicit values 0 to 3.
 */
namespace EvvaTix
{
    #region Enums
    public enum Genre
    {
        /// <summary>
        /// Value 0, so default(Genre) is Monsieur, not Inconnu.
        /// </summary>
        Monsieur,
        Madame,
        Mademoiselle,
        Inconnu,
    }
    #endregion
}
