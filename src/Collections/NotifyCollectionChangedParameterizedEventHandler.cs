/*
 * Event handler signature whose arguments are NotifyCollectionChangedParameterizedEventArgs, not
 * the standard collection-change arguments.
 */
using BRARETEC.Collections;

namespace BRARETEC.Collections
{
    public delegate void NotifyCollectionChangedParameterizedEventHandler(object sender, NotifyCollectionChangedParameterizedEventArgs e);
}
