/*
 * Value type describing one error: its entity id, title, primitive, details text and ErrorType
 * category.
 */
namespace Evnolio.SDK.UI
{
    public struct Error
    {
        public string EntityId { get; set; }
        public string ErrorTitle { get; set; }
        public string Primitive { get; set; }
        public string ErrorDetails { get; set; }
        public ErrorType ErrorType { get; set; }
    }
}
