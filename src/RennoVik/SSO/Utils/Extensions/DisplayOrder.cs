/*
 * Reorders a list after one item is dropped next to another, rewriting DisplayOrder as consecutive
 * positions in list order.
 */
using RennoVik.SSO.Data.Abstracts;
using System.Collections.Generic;

namespace RennoVik.SSO.Utils.Extensions
{
    public static class DisplayOrder
    {
        public static IList<T> Update<T>(IList<T> allList, T parent, T change)
            where T : DisplayOrderModel
        {
            var updatedList = new List<T>();
            // Starts at -1 so that the first item kept gets position 0.
            var i = -1;
            var myIndex = 0;

            T? movedItem = default;
            // When true, the moved item lands right after parent; otherwise it takes parent's slot
            // and parent moves down one.
            var orderUp = change.DisplayOrder < parent.DisplayOrder;

            foreach (var item in allList)
            {
                i++;

                if (item.Id == parent.Id)
                {
                    if (orderUp)
                    {
                        item.DisplayOrder = i;
                        updatedList.Add(item);
                        i++;
                        myIndex = i;
                    }
                    else
                    {
                        myIndex = i;
                        i++;
                        item.DisplayOrder = i;
                        updatedList.Add(item);

                    }
                }
                else if (item.Id == change.Id)
                {
                    movedItem = item;
                    // Cancels this step's increment so the moved item takes no position here. It
                    // is appended last, so the result is not sorted by DisplayOrder: moving C (2)
                    // onto A (0) in A0,B1,C2 gives A1,B2,C0.
                    i--;
                }
                else
                {
                    item.DisplayOrder = i;
                    updatedList.Add(item);
                }
            }
            // Requires change to occur in allList, since movedItem is only set in that branch.
            movedItem.DisplayOrder = myIndex;
            updatedList.Add(movedItem);
            return updatedList;
        }
    }
}
