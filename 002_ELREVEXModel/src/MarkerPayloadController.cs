/*
 * Links layback changes to markers so each change is shown as a marker whose Payload is the change
 * and whose PayloadId is its Id. It subscribes on background threads to marker, marker-group,
 * magnetometer-reading and layback-change events. Marker events are forwarded to the payload (add,
 * update, delete). Layback events create, update or delete the matching marker. Load events on
 * either side re-join all layback changes to their markers. Magnetometer readings add a marker for
 * the current layback when it differs from both the latest recorded change and the last marker's
 * layback.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Marker;
using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Model
{
    public class MarkerPayloadController
    {
        public MarkerPayloadController(IEventAggregator eventAggregator,  IGPS gps,  IMag mag, IMarker marker, IMarkerGroup markerGroup, ILaybackHistory laybackHistory)
        {
            EventAggregator = eventAggregator;
            Gps = gps;
            this.Mag = mag;
            Marker = marker;
            this.MarkerGroup = markerGroup;
            LaybackHistory = laybackHistory;
            EventAggregator.GetEvent<MarkerDataEvent>().Subscribe(OnMarkersChangedEvent, ThreadOption.BackgroundThread);
            EventAggregator.GetEvent<MarkerGroupDataEvent>().Subscribe(OnMarkerGroupChangedEvent, ThreadOption.BackgroundThread);
            EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe((Action<MagDataEventArgs>) OnMagReadingReceivedEvent, ThreadOption.BackgroundThread);
            EventAggregator.GetEvent<LaybackChangeDataEvent>().Subscribe((Action<LaybackChangeDataEventArgs>) OnLaybackChangeEvent, ThreadOption.BackgroundThread);
        }

        private void OnMagReadingReceivedEvent(MagDataEventArgs evArgs)
        {
            // No marker is made while the current layback matches the latest recorded change; that
            // change is handled by the layback-change events.
            if (LaybackHistory.Current.VirtuallyEquals(LaybackHistory.Changes.LastOrDefault()))
                return;

            MarkerVO lastMarker = Marker.Markers.LastOrDefault();
            // This also skips when the last marker in the list already carries this distance and
            // offset, so repeated readings add no duplicates. For example, with a current layback
            // of 25.0 m / -3.0 m and a last marker of 25.0 / -3.0, it returns; after a change to
            // 30 m, the next reading adds a marker.
            if (lastMarker != null && lastMarker.Payload is LaybackChangeVO lbChange )
            {
                if (lbChange.Distance.VirtuallyEquals(LaybackHistory.Current.Distance)
                 && lbChange.Offset.VirtuallyEquals(LaybackHistory.Current.Offset))
                 return;
            }

            MarkCurrentLayback(evArgs.MagReading.ReadingTime);
        }

        public void MarkCurrentLayback(DateTime time)
        {
            double distance = LaybackHistory.Current.Distance;
            double offset = LaybackHistory.Current.Offset;

            // Applied and Created are both stamped with the reading time, so the change reads as
            // taking effect at that reading.
            var lbChange = new LaybackChangeVO(time, distance, offset)
            {
                Applied = time, Created = time
            };
            
            var marker = CreateLaybackMarker(lbChange);
            Marker.Add(marker);
        }


        private void OnMarkersChangedEvent(MarkerDataEventArgs args)
        {
            switch (args.Action)
            {
                case MarkerDataAction.Load:
                    JoinMarkerPayloads();
                    break;
                case MarkerDataAction.Add:
                    AddMarkerPayloadToList(args.Marker);
                    break;
                case MarkerDataAction.Edit:
                    CascadeUpdateFromMarkerToPayload(args.Marker);
                    break;
                case MarkerDataAction.Delete:
                    DeletePayloadFromMarker(args.Marker);
                    break;

            }
        }

        private void OnMarkerGroupChangedEvent(MarkerGroupDataEventArgs args)
        {
            if (args.Action == MarkerGroupDataAction.Delete)
            {
                // ToList takes a snapshot, so deleting payloads cannot alter the sequence being
                // enumerated.
                foreach (var mv in Marker.Markers.Where(m => m.GroupID == args.MarkerGroup.ID).ToList())
                {
                    DeletePayloadFromMarker(mv);
                }
            }
        }

        public void AddMarkerPayloadToList(MarkerVO markerVo)
        {            
            markerVo.Payload?.Add();
        }

        public void CascadeUpdateFromMarkerToPayload(MarkerVO markerVo)
        {
            // The result is null when there is no payload, and the next line then does nothing.
            // Only an explicit false skips an existing payload.
            bool? needsUpdateResult = markerVo.Payload?.NeedsUpdateFromMarker(markerVo);
            if (needsUpdateResult is false) return;

            markerVo.Payload?.UpdateFromMarker(markerVo);
        }

        private void DeletePayloadFromMarker(MarkerVO markerVo)
        {
            markerVo.Payload?.Delete();
        }

        private void OnLaybackChangeEvent(LaybackChangeDataEventArgs args)
        {
            switch (args.Action)
            {
                case DataAction.Load:
                    JoinMarkerPayloads();
                    break;
                case DataAction.Add:
                    AddLaybackMarker(args.Change);
                    break;
                case DataAction.Edit:
                    UpdatePayloadMarker(args.Change);
                    break;
                case DataAction.Delete:
                    DeletePayloadMarker(args.Change);
                    break;
            }
        }

        public IEventAggregator EventAggregator { get; }

        public IGPS Gps { get; }

        public IMag Mag { get; }

        public IMarker Marker { get; }

        public IMarkerGroup MarkerGroup { get; }

        public ILaybackHistory LaybackHistory { get; }

         private void JoinMarkerPayloads()
        {
            // Each change is matched by the stored PayloadId, and the history's own instance is
            // attached as the payload. A change with no marker gets a newly created one.
            foreach (var lbc in LaybackHistory.Changes)
            {
                var marker = Marker.Markers.FirstOrDefault(m => m.PayloadId == lbc.Id);
                if (marker == null)
                {
                    Marker.AddMarker(CreateLaybackMarker(lbc));
                }
                else
                {
                    marker.Payload = lbc;
                }
            }
        }

        private void AddLaybackMarker(LaybackChangeVO lbc)
        {
            // The match is on the attached payload's Id, not PayloadId, so an unjoined marker does
            // not count and a marker is requested through AddMarkerCommand.
            var marker = Marker.Markers.FirstOrDefault(m => m.Payload?.Id == lbc.Id);
            if (marker != null) return;
            SurveyCommands.AddMarkerCommand.Execute(CreateLaybackMarker(lbc));
        }

        private MarkerVO CreateLaybackMarker(LaybackChangeVO lbChange)
        {
            // The marker goes into the group that LaybackHistory supplies, placed at the fish
            // position from GPS readings at the change time. With Distance 25.04 and Offset -3.26,
            // Label is "Layback: 25.0m, offset:-3.3m " and MarkerText reads "Layback set to 25.0m
            // offset by 3.3m to port". Only a SafeSign of 1 gives starboard.
            var markerGroupId = LaybackHistory.GetLaybackMarkerGroupId();
            var location = Gps.GPSReadings.GetFishLocation(lbChange.ChangeTime);
            return new MarkerVO()
            {
                PayloadId = lbChange.Id,
                Payload = lbChange,
                Time = lbChange.ChangeTime,
                Label = $"Layback: {lbChange.Distance:F1}m, offset:{lbChange.Offset:F1}m ",
                MarkerText = $"Layback set to {lbChange.Distance:F1}m offset by {Math.Abs(lbChange.Offset):F1}m to {(lbChange.Offset.SafeSign()==1?"starboard":"port")}",
                GroupID = markerGroupId,
                IsLocked = false,
                SnapToPath = true,
                Location = location
            };
        }

        public void UpdatePayloadMarker(IMarkerPayload payload)
        {
            MarkerVO marker = Marker.Markers.FirstOrDefault(m => m.Payload?.Id == payload.Id);
            if (marker == null)
                return;

            // The payload can rewrite or replace the marker through ref, and only a true result
            // writes the change back to the marker model.
            if (payload.UpdateMarkerVo(ref marker))
                Marker.UpdateMarker(marker);
        }

        private void DeletePayloadMarker(IMarkerPayload payload)
        {
            // A change with no marker carrying it is ignored.
            MarkerVO marker = Marker.Markers.FirstOrDefault(m => m.Payload?.Id == payload.Id);
            if (marker == null)
                return;

            SurveyCommands.DeleteMarkerCommand.Execute(marker);
            Marker.DeleteMarker(marker); 
        }
    }
}
