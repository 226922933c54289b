namespace ELREVEX.Infrastructure.Marker
{
    using System;
    using VO;

    /// <summary>
    /// Attachment carried by a survey marker; it can be cloned, edited, added and deleted alongside
    /// the marker it belongs to.
    /// </summary>
    public interface IMarkerPayload : ICloneable
    {
        Guid Id { get; set; }

        void Delete();

        /// <summary>
        /// Update any values from the marker that might have been changed
        /// in the edit dialog
        /// </summary>
        bool UpdateFromMarker(MarkerVO markerVO);

        void ShowEditView();

        void Add();

        bool UpdateMarkerVo(ref VO.MarkerVO markerVO);

        IMarkerPayload Clone();

        bool NeedsUpdateFromMarker(MarkerVO markerVO);
    }
}
