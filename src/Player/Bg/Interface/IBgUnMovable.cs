namespace Player.Bg.Interface
{
    /// <summary>
    /// Marks a background object that can't be moved in edit or build mode (rocks, trees,
    /// tombs); the controllers check for it before letting an object be dragged.
    /// </summary>
    internal interface IBgUnMovable
    {
    }
}
