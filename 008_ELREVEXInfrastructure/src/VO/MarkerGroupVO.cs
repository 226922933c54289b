/*
 * Holds a marker group's id, name, color and editability, and can be filled from a database
 * DataRow.
 */
using System.Data;
using System.Windows.Media;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure.VO
{
    public class MarkerGroupVO
    {
        /// <summary>
        /// Default ID of a new group, and MarkerVO also uses it as its default GroupID.
        /// </summary>
        public const int NoGroupId = -1;

        public const string UserMarkersGroupName = "User Markers";
        public const string LaybackMarkerGroupName = "Layback Changes";

        public int ID { get; set; } = NoGroupId;

        public bool IsUserEditable { get; set; } = true;

        #region Constructors

        public MarkerGroupVO()
        {
        }

        /// <summary>
        /// IsUserEditable keeps its default of true.
        /// </summary>
        public MarkerGroupVO(int id, string name, Color color)
        {
            this.ID    = id;
            this.Name  = name;
            this.Color = color;
        }


        /// <summary>
        /// Color stays at default(Color) with all channels zero, and IsUserEditable stays true.
        /// </summary>
        public MarkerGroupVO(int markerGroupId, string markerGroupName)
        {
            this.ID   = markerGroupId;
            this.Name = markerGroupName;
        }

        #endregion Constructors

        #region Public Properties

        public string Name { get; set; } = "";

        public Color Color { get; set; }

        /// <summary>
        /// Return the color as a signed long, so it can be saved as a huge negative int in SQL server
        /// </summary>
        /// <returns>signed long</returns>
        public long SqlColor => Color.ToInt64();

        #endregion Public Properties

        #region Public methods

        /// <summary>
        /// Builds the group through SetMarkerGroupVOFromDataRow, so the same column rules apply.
        /// </summary>
        public static MarkerGroupVO FromDataRow(DataRow currentRow)
        {
            MarkerGroupVO markerGroupVO = new MarkerGroupVO();

            markerGroupVO.SetMarkerGroupVOFromDataRow(currentRow);
            return markerGroupVO;
        }


        /// <summary>
        /// Reads the MarkerGroupID, MarkerGroupName and MarkerGroupColor columns. A missing column,
        /// or a DBNull id or color, throws. IsUserEditable is not read and keeps its current value.
        /// </summary>
        public void SetMarkerGroupVOFromDataRow(DataRow currentRow)
        {
            this.ID = Convert.ToInt32(currentRow["MarkerGroupID"]);

            this.Name = currentRow["MarkerGroupName"].ToString();
            this.Color = Convert.ToUInt32(currentRow["MarkerGroupColor"]).ToColor();
        }

        #endregion Public methods
    }
}
