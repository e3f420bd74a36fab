// A GridView for the control panel's templates that behaves as .NET's does where Mono's differs:
// it raises RowCreated of a row it binds to data once the row's data key is there (Mono adds the key
// after RowCreated, and the panel's handlers read DataKeys[row.RowIndex] then), and it passes the keys
// of a deleted row on unconverted (Mono gives a delete parameter added by name and value the type
// String, into which a Guid key cannot be converted; .NET leaves its type empty).
using System;
using System.Collections;
using System.Web.UI.WebControls;

namespace Site
{
    public class KeyedGridView : GridView
    {
        private bool binding;
        private GridViewRowEventArgs created;

        protected override void PerformDataBinding(IEnumerable data)
        {
            binding = true;
            try
            {
                base.PerformDataBinding(data);
            }
            finally
            {
                binding = false;
            }
        }

        protected override void OnRowCreated(GridViewRowEventArgs e)
        {
            if (binding && e.Row.RowType == DataControlRowType.DataRow)
                created = e;
            else
                base.OnRowCreated(e);
        }

        protected override void OnRowDeleting(GridViewDeleteEventArgs e)
        {
            ObjectDataSource source = GetDataSource() as ObjectDataSource;
            if (source != null)
            {
                foreach (Parameter parameter in source.DeleteParameters)
                    parameter.Type = TypeCode.Empty;
            }
            base.OnRowDeleting(e);
        }

        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            if (created != null && created.Row == e.Row)
            {
                created = null;
                base.OnRowCreated(e);
            }
            base.OnRowDataBound(e);
        }
    }
}
