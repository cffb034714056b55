/*
 * Kind of 110 block: Backbone or Horizontal.
 */
namespace CymeNia.UDF
{
    public enum Type110Block
    {
        Backbone,
        Horizontal
    }
}
