namespace SybilMod.Modules.Characters
{
    /// <summary>
    /// Where item models sit on a survivor. A survivor without any returns null.
    /// </summary>
    public abstract class ItemDisplaysBase
    {
    }
}
