namespace LanteFen;

// Vision des couleurs publiée par le mod daltonien ; 0 = vision normale.
internal enum ColorVision {
    Normal,
    Protanopia,
    Deuteranopia,
    Tritanopia,
}
