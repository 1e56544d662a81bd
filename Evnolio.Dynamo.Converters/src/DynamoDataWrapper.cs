/*
 * Boxes one arbitrary value, which only the constructor can set.
 */
namespace Evnolio.Dynamo.Converters {
    public class DynamoDataWrapper {
        public DynamoDataWrapper(object data) {
            Value = data;
        }

        public object Value { get; private set; }
    }
}
