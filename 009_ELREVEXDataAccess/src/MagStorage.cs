/*
 * Persists and loads a single magnetometer structure, its nodes, slots and sensor history through
 * a BOBDbContext resolved from the Unity container on each call. GetStructure reads the first
 * stored structure and fills its sensor slot usages, either from reading history for pod arrays or
 * from node slot assignments otherwise. UpdateMagnetometer writes a structure inside one
 * transaction, clearing every node's slot first and then reapplying the incoming assignments. The
 * remaining methods record a sensor slot snapshot, list all sensors, or delete all magnetometer
 * rows. Failures are caught and turned into null, empty or false results instead of propagating.
 */
using Microsoft.EntityFrameworkCore;
using ELREVEX.DataAccess.Dto;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using System.Diagnostics;
using Unity;

namespace ELREVEX.DataAccess
{
    public class MagStorage : StorageBase, IMagStorage
    {
        public MagStorage(IUnityContainer container):base(container)
        {
        }

        public MagStructure? GetStructure()
        {
            try
            {
                // Only the first Structure row is used, so the store is treated as holding one
                // structure; with none stored the method returns null.
                var result = Container.Resolve<BOBDbContext>().Structure.FirstOrDefault();
                if (result == null)
                {
                    return null;
                }
                result.SetProtocol(result.ProtocolId);
                result.SetTxcvrProtocol(result.TxcvrProtocolId);
                result.UpdateSensorListFromOnlineNodes();
                // Pod arrays derive usages from which slots have readings on record, while other
                // types use each node's current slot, adding one usage per sensor. For example, a
                // slotted node with two sensors adds two entries.
                if (result.MagType == MagType.PodArray)
                {
                    result.SensorSlotUsages = this.GetSensorHistoryList();
                }
                else
                {
                    foreach(var node in result.NodeList.Where(node => node.Slot is not null))
                    {
                        result.SensorSlotUsages.AddRange(node.Sensors.Select(sensor => new SensorTypeSlotUsage() { SensorType = sensor.Type, Slot = node.Slot }));
                    }
                }
                return result;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Builds one usage per distinct slot id in each of the five reading tables, tagged with
        /// that table's sensor type. A slot with both altimeter and tilt readings therefore yields
        /// two usages.
        /// </summary>
        private List<SensorTypeSlotUsage> GetSensorHistoryList(BOBDbContext? context = null)
        {
            if (context == null)
            {
                context = Container.Resolve<BOBDbContext>();
            }
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                List<SensorTypeSlotUsageDto> result = new List<SensorTypeSlotUsageDto>();
                // Distinct runs in the database on slot ids before materializing, so only unique
                // ids are transferred, not every reading row.
                List<SensorTypeSlotUsageDto> distinctList = context!.AltimeterReading.AsNoTracking()
                    .Select(r => r.SlotId).Distinct().ToList().Select(sid => new SensorTypeSlotUsageDto(sid) { SensorType = SensorType.Altimeter }).DistinctBy(sid => sid).ToList();
                result.AddRange(distinctList);

                distinctList = context!.DepthReading.AsNoTracking()
                    .Select(r => r.SlotId).Distinct().ToList().Select(sid => new SensorTypeSlotUsageDto(sid) { SensorType = SensorType.Pressure }).DistinctBy(sid => sid).ToList();
                result.AddRange(distinctList);

                distinctList = context!.FluxGateSensorReading.AsNoTracking()
                    .Select(r => r.SlotId).Distinct().ToList().Select(sid => new SensorTypeSlotUsageDto(sid) { SensorType = SensorType.FluxGateMag }).DistinctBy(sid => sid).ToList();
                result.AddRange(distinctList);

                distinctList = context!.TiltReading.AsNoTracking().Select(r => r.SlotId).Distinct().ToList().Select(sid => new SensorTypeSlotUsageDto(sid) { SensorType = SensorType.Tilt }).DistinctBy(sid => sid).ToList();
                result.AddRange(distinctList);

                distinctList = context!.MagSensorReading.AsNoTracking()
                    .Select(r => r.SlotId).Distinct().ToList().Select(sid => new SensorTypeSlotUsageDto(sid) { SensorType = SensorType.Mag }).DistinctBy(sid => sid).ToList();
                result.AddRange(distinctList);

                stopwatch.Stop();
                // Slot ids are resolved against the stored structure's frame; ids with no matching
                // slot keep a null Slot and are dropped by the filter below.
                var storedStructure = context.Structure.FirstOrDefault();
                if (storedStructure != null)
                {
                    foreach (var sensorTypeSlotUsage in result)
                    {
                        var slot = storedStructure.Frame.Slots.FirstOrDefault(s => s.Id == sensorTypeSlotUsage.SlotId);
                        if (slot != null)
                        {
                            sensorTypeSlotUsage.Slot = slot;
                        }
                    }
                }
                return result.Where(usage => usage.Slot is not null).Select(dto => new SensorTypeSlotUsage() { SensorType = dto.SensorType, Slot = dto.Slot! }).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // Reached only after an exception, so a failed query looks the same to callers as
            // having no history.
            return new List<SensorTypeSlotUsage>();
        }

        public SensorList? GetMasterSensorList()
        {
            var context = Container.Resolve<BOBDbContext>();
            try
            {
                // Loads every Sensor row into the list; returns null if the query throws.
                return new SensorList(context.Sensor.ToList());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return null;
        }

        public bool UpdateMagnetometer(MagStructure structure, bool ensureCreated = true)
        {
            try
            {
                // The UTC timestamp is set before saving, so every successful update records its
                // modification time.
                structure.Modified = DateTime.UtcNow;

                var context = Container.Resolve<BOBDbContext>();
                // All saves below share this transaction; if anything throws before Commit,
                // disposing it without committing rolls back, including the earlier save from the
                // slot clearing.
                using var transaction = context.Database.BeginTransaction();
                int clearedRows = 0;
                var storedStructure= context.Structure.FirstOrDefault();
                if (storedStructure is null)
                {
                    context.Structure.Add(structure);
                }
                else
                {
                    // Keeping the stored Id lets SetValues overwrite the tracked row's scalar
                    // values instead of inserting a second structure.
                    structure.Id = storedStructure.Id;
                    context.Entry(storedStructure).CurrentValues.SetValues(structure);
                    // Clearing first means any stored node missing from the incoming list ends up
                    // with no slot.
                    clearedRows = ClearAllNodeSlotAssignments(context);
                    // Update the new NodeList in the old structure
                    // First: Loop through the new structure NodeList and find the corresponding Node in the old structure and update them to match
                    foreach (var node in structure.NodeList)
                    {
                        var storedNode = context.Node.Find(node.Id);
                        if (storedNode != null)
                        {
                            context.Entry(storedNode).CurrentValues.SetValues(node);
                        }
                        else
                        {
                            storedNode = node;
                            storedStructure.NodeList.Add(storedNode);
                        }
                        if (node.Slot != null)
                        {
                            // The node is pointed at the Slot entity the context already tracks,
                            // looked up by id; if the id is not found, the node's Slot is left as
                            // it is.
                            if (context.Slot.Find(node.Slot.Id) is Slot storedSlot)
                            {
                                storedNode.Slot = storedSlot;
                            }
                        }
                        else
                        {
                            storedNode.Slot = null;
                        }
                    }
                }
                // True only when the saves changed at least one row, so an update identical to the
                // stored state returns false.
                var savedRows = context.SaveChanges() + clearedRows;
                transaction.Commit();
                return savedRows > 0;
            }
            catch (Exception ex)
            {
                // The original exception is wrapped with context before logging, and the method
                // returns false.
                LogException(new Exception("Update Magnetometer threw exception", ex), true);
            }
            return false;
        }

        /// <summary>
        /// Nulls the Slot of every node in the table and saves immediately, returning the number of
        /// rows that save changed.
        /// </summary>
        private int ClearAllNodeSlotAssignments(BOBDbContext context)
        {
            foreach (var node in context.Node)
            {
                node.Slot = null;
            }
            return context.SaveChanges();
        }

        /// <summary>
        /// Records a snapshot of the stored nodes, adding one SensorSlotChange per sensor with its
        /// node, the node's current slot and the sensor's enabled flag. Three nodes with two
        /// sensors each add six rows.
        /// </summary>
        public async Task<bool> CreateSensorSlotChangeAsync(MagStructure structure)
        {
            try
            {
                structure.DeepCopy();
                var context = Container.Resolve<BOBDbContext>();                
                var nodeList = context.Node.ToList();
                foreach(var sensorSlotChange in nodeList.SelectMany(node => node.Sensors.Select(sensor => new SensorSlotChange()
                {
                    Node = node,
                    Slot = node.Slot,
                    Sensor = sensor,
                    SensorIsEnabled = sensor.IsEnabled
                })))
                {
                    context.SensorSlotChange.Add(sensorSlotChange);
                }
                // True only if the save wrote at least one row, so a store with no nodes or
                // sensors returns false.
                return await context.SaveChangesAsync() > 0;
            }
            catch (Exception ex)
            {
                LogException(ex, true);
            }
            return false;
        }

        public bool DeleteMagnetometer()
        {
            var context = Container.Resolve<BOBDbContext>();
            // Every Magnetometer row is marked for removal; nothing is deleted until SaveChanges
            // runs.
            var rowsToRemove = context.Magnetometer;
            context.Magnetometer.RemoveRange(rowsToRemove);
            try
            {
                // An already empty table saves zero rows and returns false, the same result as a
                // failure.
                return context.SaveChanges() > 0;
            }
            catch(Exception ex) 
            { 
                // On failure the user sees a message box, the exception message goes to the
                // console, and the method returns false.
                System.Windows.MessageBox.Show("Error occurred while clearing the Magnetometer storage.");
                Console.WriteLine($"Error occurred while clearing the Magnetometer storage. \n[ {ex.Message} ]");
            }
            return false;
        }
    }
}
