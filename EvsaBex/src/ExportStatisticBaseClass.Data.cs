namespace EvsaBex
{
    public partial class ExportStatisticBaseClass
    {
        /// <summary> Extension of the destination file, with its dot </summary>
        public virtual string FileExtension
        {
            get { return ".csv"; }
        }

        public virtual E_ExportStatisticSelectionType SelectionType
        {
            get { return E_ExportStatisticSelectionType.File; }
        }
    }
}
