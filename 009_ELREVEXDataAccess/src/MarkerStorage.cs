/*
 * Stores and loads map markers and their marker groups through Entity Framework Core. Each data
 * method resolves a BOBDbContext from StorageBase.Container and maps between the entities (Marker,
 * MarkerGroup) and the value objects (MarkerVO, MarkerGroupVO). Results come back as a bool, a
 * list or null. Most failures are passed to StorageBase.LogException and turned into false or a
 * list holding whatever was read so far, but some lookups run outside a try and can throw to the
 * caller. Marker reads join each marker to its group to fill in the group name and colour, and
 * deleting a group also deletes its markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.DataAccess
{
    public class MarkerStorage : StorageBase, IMarkerStorage
    {
        /// <summary>
        /// The container goes to the base constructor; every method below resolves its context
        /// through StorageBase.Container instead of keeping one.
        /// </summary>
        public MarkerStorage(IUnityContainer container) : base(container)
        {}

        #region MARKERS
        /// <summary>
        /// Adds the Marker to the Database. If a marker has a valid Id value the "SET IDENTITY_INSERT [dbo].[Markers] ON " db sntx is used to enable manual creation of Id field value
        /// </summary>
        /// <param name="markerVo"></param>
        /// <returns>True if Marker successfully saved to Database, False if not</returns>
        public bool CreateMarker(ref MarkerVO markerVo)
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var markerEntity = EntityFromVo(markerVo);
            try
            {
                // Any Id other than MarkerVO.UnknownId is treated as a key chosen by the caller,
                // which SQL Server only accepts into an identity column while IDENTITY_INSERT is
                // on for that table.
                if (markerVo.Id != MarkerVO.UnknownId)
                {
                    // The connection is opened by hand so that the SET statement, the insert and
                    // the reset all run on one session; IDENTITY_INSERT is a session setting and
                    // would be lost if each command got its own connection.
                    db.Database.OpenConnection();
                    db.Database.ExecuteSqlRaw("SET IDENTITY_INSERT dbo.Markers ON");

                    //do the add
                    markerEntity.MarkerId = markerVo.Id;
                    db.Markers.Add(markerEntity);
                    db.SaveChanges();

                    // SQL Server lets only one table per session have IDENTITY_INSERT on, so it is
                    // switched off again before the connection is closed.
                    db.Database.ExecuteSqlRaw("SET IDENTITY_INSERT dbo.Markers OFF");
                    db.Database.CloseConnection();
                }
                else
                {
                    // Here the database assigns the key, and EF Core writes it back into
                    // markerEntity.MarkerId during SaveChanges so it can be copied to the ref
                    // argument.
                    db.Markers.Add(markerEntity);
                    db.SaveChanges();
                    markerVo.Id = markerEntity.MarkerId;

                    // MarkerNumber mirrors the key, just as the read methods set it from MarkerId.
                    markerVo.MarkerNumber = markerEntity.MarkerId;
                }

                // In the explicit-Id branch the caller's Id is returned unchanged, so only a
                // positive Id reports true.
                return markerVo.Id > 0;
            }
            catch (Exception ex)
            {
                StorageBase.LogException(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Returns a list of every Marker in the Database
        /// </summary>
        /// <returns>List of MarkerVO objects. Empty list if nothing saved in Database</returns>
        public List<MarkerVO> ReadMarkerVOs()
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var returnList = new List<MarkerVO>();
            try
            {
                // The inner join leaves out any marker whose MarkerGroupId has no matching group.
                // A null MarkedItemId becomes Guid.Empty and missing coordinates become
                // double.NaN. The stored group colour is converted to a uint and then to a Color
                // with ToColor, and results are sorted by marker time.
                db.Markers
                    .Join
                    (
                        db.MarkerGroup,
                        marker => marker.MarkerGroupId,
                        group => group.MarkerGroupId,
                        (marker, group) =>
                            new MarkerVO
                            {
                                Id = marker.MarkerId,
                                PayloadId = marker.MarkedItemId ?? Guid.Empty,
                                GroupName = group.MarkerGroupName,
                                AutoLabel = marker.AutoLabel,
                                IsLocked = Convert.ToBoolean(marker.IsLocked),
                                SnapToPath = Convert.ToBoolean(marker.SnapToPath),
                                MarkerNumber = Convert.ToInt32(marker.MarkerId),
                                Time = marker.MarkerDateTime,
                                GroupID = marker.MarkerGroupId,
                                MarkerText = marker.MarkerText,
                                Label = marker.Label,
                                Location = new GeoPoint
                                {
                                    Latitude = marker.Latitude ?? double.NaN,
                                    Longitude = marker.Longitude ?? double.NaN
                                },
                                GroupColorCode = Convert.ToUInt32(group.MarkerGroupColor),
                                GroupColor = (Convert.ToUInt32(group.MarkerGroupColor)).ToColor(),
                            }
                    )
                    .OrderBy(x => x.Time)
                    .ForEach(x => returnList.Add(x));
            }
            catch (Exception ex)
            {
                // If enumeration fails partway, the markers already added stay in the list, so
                // callers can get a partial result rather than an empty one.
                StorageBase.LogException(ex, true);
            }

            return returnList;
        }

        /// <summary>
        /// Returns every Marker in the Database that has a groupId.
        /// </summary>
        /// <param name="groupId">id of Marker group to search for</param>
        /// <returns>List of MarkerVO objects. Empty list if no Markers matching groupID</returns>
        public List<MarkerVO> ReadMarkerVOs(int groupId)
        {
            // Same projection as the parameterless overload, but rows are filtered by group after
            // the join and are not sorted.
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var returnList = new List<MarkerVO>();

            // Unlike the overload above, there is no try/catch here, so database errors reach the
            // caller.
            db.Markers
                .Join
                (
                    db.MarkerGroup,
                    marker => marker.MarkerGroupId,
                    group => group.MarkerGroupId,
                    (marker, group) =>
                        new MarkerVO
                        {
                            Id = marker.MarkerId,
                            PayloadId = marker.MarkedItemId ?? Guid.Empty,
                            GroupName = group.MarkerGroupName,
                            AutoLabel = marker.AutoLabel,
                            IsLocked = Convert.ToBoolean(marker.IsLocked),
                            SnapToPath = Convert.ToBoolean(marker.SnapToPath),
                            MarkerNumber = Convert.ToInt32(marker.MarkerId),
                            Time =marker.MarkerDateTime,
                            GroupID = marker.MarkerGroupId,
                            MarkerText = marker.MarkerText,
                            Label = marker.Label,
                            Location = new GeoPoint
                            {
                                Latitude = marker.Latitude ?? double.NaN,
                                Longitude = marker.Longitude ?? double.NaN
                            },
                            GroupColorCode = Convert.ToUInt32(group.MarkerGroupColor),
                            GroupColor = (Convert.ToUInt32(group.MarkerGroupColor)).ToColor(),
                        }
                )
                .Where(group => group.GroupID == groupId)
                .ForEach(x => returnList.Add(x));

            return returnList;
        }

        /// <summary>
        /// Saves the input MarkerVO to the database
        /// </summary>
        /// <param name="markerVo"></param>
        /// <returns>true on success, false on failure</returns>
        public bool UpdateMarker(MarkerVO markerVo)
        {
            //invalid Id value
            if (markerVo.Id < 0)
                return false;

            // The entity is loaded and tracked, so SaveChanges below writes only the properties
            // changed on it.
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var existing = db.Markers.FirstOrDefault
            (
                x => x.MarkerId == markerVo.Id
            );

            //Marker not found in database, update failure.
            if (existing == null)
            {
                return false;
            }

            // PayloadId is not copied, so the marked item of an existing marker can't be changed
            // through this method.
            existing.MarkerDateTime = markerVo.Time;
            existing.MarkerGroupId = markerVo.GroupID;
            existing.Label = markerVo.Label;
            existing.MarkerText = markerVo.MarkerText;
            existing.AutoLabel = markerVo.AutoLabel;
            // A null Location clears both stored coordinates.
            existing.Latitude = markerVo.Location?.Latitude;
            existing.Longitude = markerVo.Location?.Longitude;
            existing.IsLocked = markerVo.IsLocked;
            existing.SnapToPath = markerVo.SnapToPath;

            try
            {
                // SaveChanges returns the number of rows written; if every copied value equals the
                // stored one, EF Core sends no update and this reports false.
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
                return false;
            }
        }

        /// <summary>
        /// Saves the input MarkerVOs to the database
        /// </summary>
        /// <param name="markerVos"></param>
        /// <returns>true on success, false on failure</returns>
        public bool UpdateMarkers(List<MarkerVO> markerVos)
        {
            // No existing rows are read. Fresh entities are built from the VOs and UpdateRange
            // marks them for writing, so every mapped column, including MarkedItemId, is
            // overwritten. A null list throws here, outside the try, and an empty list saves
            // nothing and returns false.
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var entities = new List<Marker>();
            markerVos.ForEach(vo => { entities.Add(EntityFromVo(vo)); });

            db.Markers.UpdateRange(entities);

            try
            {
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
                return false;
            }
        }

        /// <summary>
        /// Deletes the input MarkerVO from the database
        /// </summary>
        /// <param name="markerVo"></param>
        /// <returns>true on success, false on failure</returns>
        public bool DeleteMarker(MarkerVO markerVo)
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            // The lookup runs outside the try, so a query error reaches the caller, while an
            // unknown Id returns false.
            var existing = db.Markers.FirstOrDefault(x => x.MarkerId == markerVo.Id);

            if (existing == null)
            {
                return false;
            }

            try
            {
                db.Remove(existing);
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
                return false;
            }
        }

        /// <summary>
        /// Deletes any Markers that have the input groupId from the database
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>true if successful (and items deleted), false on failure (or nothing deleted)</returns>
        public bool DeleteMarkers(int groupId)
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            // This is only a query. RemoveRange enumerates it, loading the matching rows outside
            // the try, and when there are none SaveChanges writes nothing and false is returned.
            var existing = db.Markers.Where(x => x.MarkerGroupId == groupId);

            db.RemoveRange(existing);

            try
            {
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
                return false;
            }
        }

        /// <summary>
        /// Maps a value object to a new, untracked entity. The key is set only for a positive Id;
        /// otherwise it keeps its default, so the database can assign one on insert.
        /// </summary>
        private static Marker EntityFromVo(MarkerVO markerVo)
        {
            var markerEntity = new Marker()
            {
                MarkerDateTime = markerVo.Time,
                MarkerGroupId = markerVo.GroupID,
                MarkedItemId = markerVo.PayloadId,
                Label = markerVo.Label,
                MarkerText = markerVo.MarkerText,
                AutoLabel = markerVo.AutoLabel,
                Latitude = markerVo.Location?.Latitude,
                Longitude = markerVo.Location?.Longitude,
                IsLocked = markerVo.IsLocked,
                SnapToPath = markerVo.SnapToPath,
            };

            if (markerVo.Id > 0)
                markerEntity.MarkerId = markerVo.Id;

            return markerEntity;
        }
        #endregion

        #region MARKER GROUP
        // CRUD for MarkerGroups

        public bool CreateMarkerGroup(ref MarkerGroupVO markerGroupVo)
        {
            // The group's ID is left unset by MarkerGroupFromVO, so the database assigns it.
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var markerGroup = MarkerGroupFromVO(markerGroupVo);

            try
            {
                db.MarkerGroup.Add(markerGroup);
                // The generated key is copied back to the ref argument only when a row was
                // actually written; on failure the VO keeps its old ID.
                if (db.SaveChanges() > 0)
                {
                    markerGroupVo.ID = markerGroup.MarkerGroupId;
                    return true;
                }
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
            }

            return false;
        }

        public List<MarkerGroupVO> ReadMarkerGroupVOs()
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var groups = new List<MarkerGroupVO>();

            try
            {
                // Enumerates the whole MarkerGroup set; on an error the groups converted so far
                // are still returned.
                db.MarkerGroup.ForEach(x => { groups.Add(MarkerGroupToVO(x)); });
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
            }

            return groups;
        }

        public MarkerGroupVO ReadMarkerGroupVO(int groupId)
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var existing = db.MarkerGroup.FirstOrDefault(x => x.MarkerGroupId == groupId);

            // No match gives null here, and null is returned.
            return existing == null ? null : MarkerGroupToVO(existing);
        }

        public bool UpdateMarkerGroup(MarkerGroupVO markerGroupVo)
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            // First throws when no group has this ID, and it runs outside the try, unlike the
            // FirstOrDefault lookups elsewhere, so a missing group surfaces as an exception rather
            // than false.
            var existing = db.MarkerGroup.First(x => x.MarkerGroupId == markerGroupVo.ID);

            // The key is assigned its own current value, which leaves the key unchanged.
            existing.MarkerGroupId = markerGroupVo.ID;
            existing.MarkerGroupName = markerGroupVo.Name;
            existing.MarkerGroupColor = markerGroupVo.SqlColor;
            // The database column holds an integer, so true becomes 1 and anything else becomes 0.
            existing.IsUserEditable = markerGroupVo.IsUserEditable == true ? 1 : 0;

            try
            {
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
                return false;
            }
        }

        public bool DeleteMarkerGroup(MarkerGroupVO markerGroupVo)
        {
            var db = StorageBase.Container.Resolve<BOBDbContext>();
            var entity = db.MarkerGroup.FirstOrDefault(x => x.MarkerGroupId == markerGroupVo.ID);

            if (entity == null)
            {
                return false;
            }

            try
            {
                // The group and all its markers are removed in one SaveChanges. EF Core wraps a
                // multi-statement save in a transaction by default, so either both are deleted or
                // neither is.
                db.Remove(entity);

                var markers = db.Markers.Where(m => m.MarkerGroupId == entity.MarkerGroupId);
                db.Markers.RemoveRange(markers);

                // True when at least one row, the group or a marker, was deleted.
                return db.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                StorageBase.LogException(e, true);
                return false;
            }
        }

        /// <summary>
        /// Only a stored IsUserEditable of exactly 1 reads as true; for example, 2 becomes false.
        /// The colour is rebuilt from the stored number with the same uint-to-Color conversion that
        /// the marker reads use.
        /// </summary>
        private static MarkerGroupVO MarkerGroupToVO(MarkerGroup markerGroup)
        {
            return new MarkerGroupVO
            {
                ID = markerGroup.MarkerGroupId,
                IsUserEditable = markerGroup.IsUserEditable == 1 ? true : false,
                Name = markerGroup.MarkerGroupName,
                Color = Convert.ToUInt32(markerGroup.MarkerGroupColor).ToColor()
            };
        }

        /// <summary>
        /// Builds an untracked group entity for insertion. The key is not set, so the database
        /// generates it, and the editable flag is mapped to 1 or 0 as in UpdateMarkerGroup.
        /// </summary>
        private static MarkerGroup MarkerGroupFromVO(MarkerGroupVO markerGroupVo)
        {
            return new MarkerGroup()
            {
                MarkerGroupName = markerGroupVo.Name,
                MarkerGroupColor = markerGroupVo.SqlColor,
                IsUserEditable = markerGroupVo.IsUserEditable == true ? 1 : 0
            };
        }

        #endregion
    }
}
