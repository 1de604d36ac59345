/*
 * Enumerations that classify contours by type, side and form.
 */
namespace EvroNo.Grasshopper.Utilities;
public enum ContourType {
    Unset,
    Gap,
    Hole
}

public enum ContourSide {
    Unset,
    Outer,
    Inner
}
public enum ContourForm {
    Unset,
    Line,
    Arc
}
