/// <summary>
/// Chooser signature: given the candidate AITrackLink entries, it returns the one to follow.
/// </summary>
public delegate AITrackLink SelectNextLinkDelegate(System.Collections.Generic.List<AITrackLink> links);
