/*
 * Orders form items by SortValue and places items without a value first.
 */
namespace belverex.DNN.Modules.Form.Business
{
    public class FormItemComparer
    {
        public int Compare(FormItemInfo x, FormItemInfo y)
        {
            if (!x.SortValue.HasValue && !y.SortValue.HasValue)
            {
                return 0;
            }
            if (!x.SortValue.HasValue)
            {
                return -1;
            }
            if(!y.SortValue.HasValue)
            {
                return 1;
            }
            // Example: the values null, 5 and 2 sort as null, 2, 5. Two nulls, or two equal
            // values, compare as 0.
            if (x.SortValue == y.SortValue)
            {
                return 0;
            }
            else if (x.SortValue < y.SortValue)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
}
