namespace phoneApp.CustomRenderer
{
    /// <summary>
    /// The page animations BaseViewModel's navigation methods ask a TransitionNavigationPage for.
    /// </summary>
    public enum TransitionType
    {
        SlideFromLeft,
        SlideFromRight,
        SlideFromTop,
        SlideFromBottom,
        Fade,
        Flip,
        Scale
    }
}
