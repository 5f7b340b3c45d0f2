// Stand-in for Telerik's RadDataGrid commands: a DataGridCommand added to RadDataGrid.Commands
// runs instead of the grid's own action for its Id and may call CommandService.ExecuteDefaultCommand
// to run that action (BeginEdit starts a cell edit, CommitEdit writes the edited value to the item).
namespace Telerik.XamarinForms.DataGrid.Commands
{
    public enum DataGridCommandId
    {
        BeginEdit,
        CommitEdit
    }

    public class DataGridCommand
    {
        public DataGridCommandId Id { get; set; }

        public RadDataGrid Owner { get; internal set; }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual void Execute(object parameter)
        {
            Owner.CommandService.ExecuteDefaultCommand(Id, parameter);
        }
    }

    public class DataGridCommandService
    {
        public void ExecuteDefaultCommand(DataGridCommandId id, object parameter)
        {
            var context = parameter as EditContext;
            if (id == DataGridCommandId.CommitEdit && context != null)
                PropertyPath.SetValue(context.CellInfo.Item, context.CellInfo.Column.PropertyName, context.NewValue);
        }
    }

    public class EditContext
    {
        internal EditContext(DataGridCellInfo cellInfo)
        {
            CellInfo = cellInfo;
        }

        public DataGridCellInfo CellInfo { get; }

        internal object NewValue { get; set; }
    }
}
