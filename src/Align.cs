/*
 * Lists image alignments; PageViewer passes Right or Center to AddImage.
 */
namespace NorlaVan
{
    public enum Align
    {
        Left = 0,
        Right = 1,
        Center = 2,
    }
}
