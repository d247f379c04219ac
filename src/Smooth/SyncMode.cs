/*
 * Names axis combinations, from all three axes through pairs and single axes to none.
 */
namespace Smooth
{
    public enum SyncMode
    {
        XYZ,
        XY,
        XZ,
        YZ,
        X,
        Y,
        Z,
        NONE
    }
}
