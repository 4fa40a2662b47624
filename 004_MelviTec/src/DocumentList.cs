/*
 * Declares two content categories, learning and bonus, inside DocumentList.
 */
namespace MelviTec
{
    public class DocumentList
    {
       public enum ContentType { LearningContent, BonusContent }
    }
}
