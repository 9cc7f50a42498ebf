/*
 * Builds integer triggers stored by key in a trigger database, creating any missing key with value
 * 0 so that each requested key yields a trigger. Each ChangeTrigger returned carries two callbacks
 * that capture the key wrapper and route to Reset and Set, which write the value back under that
 * same key. The batch Get reads all rows once and matches keys in memory, falling back to one
 * lookup per key when the bulk read fails. Clear opens the database if it is closed, then removes
 * every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Registrator.Core.Models;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;

namespace Registrator.Core.Triggers
{
    public class TriggerFactory : ITriggerFactory
    {
        private ITriggerDbManager _triggerDb;

        public TriggerFactory(ITriggerDbManager triggerDb)
        {
            _triggerDb = triggerDb;
        }

        public ChangeTrigger<int> Get(TriggerKeyWrapper keyWrapper)
        {
            // A read error and a missing row are handled alike: both lead to creating the key with
            // value 0.
            var triggerResult = _triggerDb.GetByKey(keyWrapper.Key);
            if (triggerResult.IsError || triggerResult.Data == null)
            {
                var addResult = _triggerDb.Create(new TriggerData(keyWrapper.Key, 0));
                if (addResult.IsError)
                {
                    // If the create fails the row may still exist, so it is read once more; only
                    // when that read also fails is an unsaved trigger with value 0 returned, its
                    // callbacks still bound to the key.
                    Crashes.TrackError(new Exception($"Not found key {keyWrapper.Key} {addResult.ErrorCode}{addResult.Message}"));
                    var trigger2Result = _triggerDb.GetByKey(keyWrapper.Key);
                    if (trigger2Result.IsError || trigger2Result.Data == null)
                    {
                        Crashes.TrackError(new Exception($"Not found again key {keyWrapper.Key} {trigger2Result.ErrorCode}{trigger2Result.Message}"));
                        return new ChangeTrigger<int>(keyWrapper.Key, 0, () => { Reset(keyWrapper); }, value => { Set(keyWrapper, value); });
                    }
                    return new ChangeTrigger<int>(keyWrapper.Key, trigger2Result.Data.Value, () => { Reset(keyWrapper); }, value => { Set(keyWrapper, value); });
                }
                // Re-read after a successful create so the trigger starts from the value as
                // stored.
                triggerResult = _triggerDb.GetByKey(keyWrapper.Key);
            }
            return new ChangeTrigger<int>(keyWrapper.Key, triggerResult.Data.Value, () => { Reset(keyWrapper); }, value => { Set(keyWrapper, value); });
        }

        public ChangeTrigger<int>[] Get(params TriggerKeyWrapper[] keyWrappers)
        {
            var result = new List<ChangeTrigger<int>>();
            // One bulk read replaces a lookup per key; on failure each key goes through the
            // single-key Get, which creates missing rows itself.
            var allResult = _triggerDb.GetAll();
            if (allResult.IsError)
            {
                Crashes.TrackError(new Exception($"Err get all triggers {allResult.ErrorCode}{allResult.Message}"));
                return keyWrappers.Select(kw => Get(kw)).ToArray();
            }
            var all = allResult.Data;
            foreach (var kw in keyWrappers)
            {
                // Matches on Key only, so if several rows shared a key the first one found would
                // be used.
                var trigger = all.FirstOrDefault(x => x.Key == kw.Key);
                ChangeTrigger<int> t;
                if (trigger == null)
                {
                    var addResult = _triggerDb.Create(new TriggerData(kw.Key, 0));
                    if (addResult.IsError)
                    {
                        Crashes.TrackError(new Exception($"Err add trigger key: {kw.Key} {addResult.ErrorCode}{addResult.Message}"));
                        t = new ChangeTrigger<int>(kw.Key, 0, () => { Reset(kw); }, value => { Set(kw, value); });
                    }
                    else
                    {
                        var tResult = _triggerDb.GetByKey(kw.Key);
                        // If the read after a successful create fails, the trigger starts at 0,
                        // the same value just written.
                        t = tResult.IsError ? new ChangeTrigger<int>(kw.Key, 0, () => { Reset(kw); }, value => { Set(kw, value); })
                            : new ChangeTrigger<int>(kw.Key, tResult.Data.Value, () => { Reset(kw); }, value => { Set(kw, value); });
                    }
                }
                else
                    t = new ChangeTrigger<int>(kw.Key, trigger.Value, () => { Reset(kw); }, value => { Set(kw, value); });
                result.Add(t);
            }
            return result.ToArray();
        }

        public DALResult Clear()
        {
            OpenDbIfNeed();
            return DALResult.Convert(_triggerDb.RemoveAll());
        }

        public void Reset(TriggerKeyWrapper keyWrapper)
        {
            // Writes 0, the same value new keys are created with.
            _triggerDb.EditByKey(keyWrapper.Key, 0);
        }

        public void Set(TriggerKeyWrapper keyWrapper, int value)
        {
            _triggerDb.EditByKey(keyWrapper.Key, value);
        }
        private bool OpenDbIfNeed()
        {
            // Returns true in every case, so the return value carries no status.
            if (_triggerDb.IsClosed())
                _triggerDb.Open();
            return true;
        }
    }
}
