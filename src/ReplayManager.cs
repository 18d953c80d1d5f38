/*
 * Records an attack battle as a replay, turns it into a compressed Base64 string, and reverses
 * that process to load a replay. StartRecords snapshots both sides' troops, buildings, heroes and
 * guild buffs as JSON into a new ReplayRecordData, maps each hero id to a short H-index and opens
 * the item list. Record then appends timestamped items while the game mode is ATTACK or
 * GUILD_ATTACK. StripHeroObjects and SetDamagedBgObjects may rewrite snapshots afterwards.
 * SaveRecords sorts the items, rebases their times, turns them into commands, deflates the
 * serialized record and stores it in serializedReplayRecordingData. GetReplayData decodes Base64,
 * inflates the bytes and deserializes them into a ReplayData.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using ICSharpCode;
using System.IO;
using System.Text;
using Player.Common.Interface;
using Player.Replay;

using Player;
using Player.Guild;
using Player.Hero;
using Player.Component;
using RenriVo.Controller;

namespace RenriVo.Manager;

public class ReplayManager
{
	/// <summary>
	/// Replaced by each StartRecords call; it is the target of every later snapshot rewrite and of
	/// SaveRecords.
	/// </summary>
	private ReplayRecordData _currentData;
	/// <summary>
	/// Null until the first StartRecords call; Record ignores calls while it is null, and
	/// SaveRecords needs it to be set.
	/// </summary>
	List<ReplayRecordItem> _currentRecordingItemList;

	static ReplayManager _instance;

	private ReplayManager() {}

	/// <summary>
	/// Created lazily on first access; because the constructor is private, this getter is the only
	/// way to get an instance.
	/// </summary>
	public static ReplayManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ReplayManager();
			}

			return _instance;
		}
	}
	
	/// <summary>
	/// Holds the Base64 result of the last SaveRecords call until FlushSerialziedData sets it to
	/// null.
	/// </summary>
	public string serializedReplayRecordingData
	{
		get;
		private set;
	}

	public void StartRecords(string recordName, PlayerData attacker, PlayerData defender, bool isGuildAttack = false)
	{
		// Outside ATTACK and GUILD_ATTACK nothing is reset, so the state of any earlier recording
		// stays in place.
		if(!IsRecordable()) return;

		_currentData = new ReplayRecordData();

		// 시작 시점에서 저장을 합니다.
		// 공격자 troop 배치.
		_currentData.attackerTroopDataSnapshot = Json.Serialize(attacker.troopData.Serialize());

		// 방어자 troop 배치.
		Dictionary<string, object> defenderTroopData = defender.troopData.Serialize();
		(defenderTroopData["TROOP_LEVEL_LIST"] as Dictionary<string, object>).Clear();
		(defenderTroopData["TROOPOBJECTS"] as Dictionary<string, object>).Clear();
		(defenderTroopData["TROOPOBJECTS_IN_TROJANHORSE"] as Dictionary<string, object>).Clear();
		// The three cleared entries must exist in the serialized defender troop data, or the
		// indexer throws KeyNotFoundException; clearing them keeps the keys but stores empty maps
		// in the snapshot.
		_currentData.defenderTroopDataSnapshot = Json.Serialize(defenderTroopData);

		// 방어자 건물 배치.
		if (isGuildAttack)
		{
			// For a guild attack the building snapshot also holds the currently damaged objects
			// under DAMAGED_BGDATA; SetDamagedBgObjects can later rewrite that key from
			// GetPrevDamagedBgObject.
			var bgData = defender.bgData.Serialize();
			var damagedBGData = defender.bgData.GetDamagedBgObject();
			bgData.Add("DAMAGED_BGDATA", damagedBGData);
			_currentData.defenderBgDataSnapshot = Json.Serialize(bgData);
		}
		else
		{
			_currentData.defenderBgDataSnapshot = Json.Serialize(defender.bgData.Serialize());
		}
		
		// 방어자 영웅 배치.
		_currentData.defenderHeroDataSnapshot = Json.Serialize(defender.heroData.Serialize());
		
		// 공격자 영웅 배치.
		_currentData.attackerHeroDataSnapshot = Json.Serialize(attacker.heroData.SerializeReplay());

		// 공격측 길드스킬 데이타
		if(attacker.guildData != null)
		{
			GuildData guildData = attacker.guildData;
			Dictionary<string, object> SerializeGuildBuffData = SerializeGuildBuff(guildData);
			// SerializeGuildBuff returns null when the guild has no active buffs, and then this
			// snapshot stays unset.
			if(SerializeGuildBuffData != null)
			{
				_currentData.attackerGuildBuffSnapShot = Json.Serialize(SerializeGuildBuffData);
			}
		}

		// 방어측 길드스킬 데이타
		if(defender.guildData != null)
		{
			GuildData guildData = defender.guildData;
			Dictionary<string, object> SerializeGuildBuffData = SerializeGuildBuff(guildData);
			if(SerializeGuildBuffData != null)
			{
				_currentData.defenderGuildBuffSnapShot = Json.Serialize(SerializeGuildBuffData);
			}
		}

		// 화면상에서 UID 값을 짧은 것으로 대체합니다. 리플레이 용량을 줄이기 위함.
		int index = 0;

		// attacker, defender 둘다 남기고, 영웅이 생성됬는지 시점에 따라 그 부분만 추가를 시킨다. 
		foreach (HeroObject heroObject in attacker.heroData.heroObjects)
		{
			// index is shared by both loops, so attacker heroes take the first numbers; for
			// example, attacker heroes a and b and defender heroes c and a give a→H0, b→H1 and
			// c→H2, and the repeated a uses no number.
			if (!_currentData.heroIdList.ContainsKey(heroObject.id))
			{
				string H = "H" + index.ToString();
				_currentData.heroIdList.Add(heroObject.id, H);
				index++;
			}
		}

		foreach (HeroObject heroObject in defender.heroData.heroObjects)
		{
			if (!_currentData.heroIdList.ContainsKey(heroObject.id))
			{
				string H = "H" + index.ToString();
				_currentData.heroIdList.Add(heroObject.id, H);
				index++;
			}
		}

		// The mapping is serialized here and also kept in heroIdList, which SaveRecords reads
		// through GetHeroIndexedId.
		_currentData.heroIDListSnapshot = Json.Serialize(_currentData.heroIdList);

		// A fresh list discards the items of any earlier recording.
		_currentRecordingItemList = new List<ReplayRecordItem>();
	}
	
	bool IsRecordable()
	{
		return Main.instance.gameMode == Main.GameModeType.ATTACK ||
			Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK;
	}

	public void Record(ReplayCommand type, IRecordable caller, IDestructible target, object metadata = null)
	{
		if(!IsRecordable()) return;

		if(_currentRecordingItemList != null)
		{
			ReplayRecordItem item = new ReplayRecordItem();

			if(type == ReplayCommand.DEPLOY && caller is CompHeroObject)
			{
				// Only heroes that issue a DEPLOY command are kept, so StripHeroObjects can later
				// drop undeployed heroes.
				_currentData.deployedHeroObjectIds.Add(caller.id); // 공격 시점에 배치된 HeroObject만 따로 저장합니다.
			}

			item.logType			= type;
			// Time.time is game time in seconds; SaveRecords sorts items by it and subtracts the
			// earliest value.
			item.timeStamp 			= Time.time;

			// DONATION items leave entity id and type empty and never read caller, so only this
			// command accepts a null caller.
			if(type != ReplayCommand.DONATION)
			{
				item.entityId 			= caller.id;
				item.entityType			= caller.typeName;
			}
			else
			{
				item.entityId			= string.Empty;
				item.entityType			= string.Empty;
			}

			// A null target becomes an empty targetId.
			item.targetId           = target != null ? target.id : string.Empty;
			item.metadata 			= metadata;

			_currentRecordingItemList.Add(item);
		}
	}

	/// <summary>
	/// Because of the Conditional attribute, calls to this method are kept only when UNITY_EDITOR
	/// is defined; it formats metadata into stringMetadata, with special handling for MOVE
	/// positions, point lists and dictionaries.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	void RecordLog(ReplayCommand type, IRecordable caller, IDestructible target, object metadata)
	{
		string stringMetadata = string.Empty;

		if (type == ReplayCommand.MOVE)
		{
			if (metadata is Vector3)
			{
				stringMetadata = ((Vector3)metadata).ToString();
			}
			else if (metadata is List<Vector3>)
			{
				stringMetadata = (metadata as List<Vector3>).ToListString();
			}
			else if (metadata is Dictionary<string, object>)
			{
				stringMetadata = Json.Serialize(metadata as Dictionary<string, object>);
			}
			else if (metadata != null)
			{
				stringMetadata = metadata.ToString();
			}
			else
			{
				stringMetadata = string.Empty;
			}
		}
		else if (metadata != null)
		{
			if (metadata is Dictionary<string, object>)
			{
				stringMetadata = Json.Serialize(metadata as Dictionary<string, object>);
			}
			else
			{
				stringMetadata = metadata.ToString();
			}
		}
	}

	public void StripHeroObjects()
	{
		// The attacker hero data is rebuilt from its own snapshot JSON rather than from live data,
		// so this must run after StartRecords, and it changes only that snapshot.
		PlayerData attacker = new PlayerData(0L, true);
		attacker.heroData.Deserialize(Json.Deserialize(_currentData.attackerHeroDataSnapshot) as Dictionary<string, object>);

		var newHeroData = new HeroData(attacker);

		foreach (HeroObject hero in attacker.heroData.heroObjects)
		{
			bool match = false;
			// A linear search over deployedHeroObjectIds for each hero; an id that was recorded
			// twice matches exactly as one recorded once.
			for (int i=0; i<_currentData.deployedHeroObjectIds.Count; ++i)
			{
				if (hero.id == _currentData.deployedHeroObjectIds[i])
				{
					match = true;
					break;
				}
			}

			if (match)
			{
				newHeroData.AddHero(hero.id, hero);
			}
		}

		_currentData.attackerHeroDataSnapshot = Json.Serialize(newHeroData.Serialize());
	}

	/// <summary>
	/// Overwrites the defender building snapshot taken in StartRecords with the current buildings
	/// plus GetPrevDamagedBgObject under DAMAGED_BGDATA.
	/// </summary>
	public void SetDamagedBgObjects(PlayerData defenderPlayerData)
	{
		var bgData = defenderPlayerData.bgData.Serialize();
		var damagedBGData = defenderPlayerData.bgData.GetPrevDamagedBgObject();

		bgData.Add("DAMAGED_BGDATA", damagedBGData);
		_currentData.defenderBgDataSnapshot = Json.Serialize(bgData);
	}

	public void SaveRecords()
	{
		// When nothing was recorded, the commands already in _currentData are left as they are and
		// only the snapshots are encoded.
		if(_currentRecordingItemList.Count > 0)
		{
			// OrderBy is stable, so equal stamps keep their recording order; for example, stamps
			// 20.0, 12.5 and 15.0 sort to 12.5, 15.0 and 20.0, giving battleTimeInSeconds 7.5 and
			// command times 0, 2.5 and 7.5.
			_currentRecordingItemList = _currentRecordingItemList.OrderBy(item => item.timeStamp).ToList();
			
			float startTime = _currentRecordingItemList[0].timeStamp;
			float endTime = _currentRecordingItemList[_currentRecordingItemList.Count-1].timeStamp;
			
			_currentData.battleTimeInSeconds = endTime - startTime;
			// Existing commands are cleared first, so calling SaveRecords twice does not duplicate
			// them.
			_currentData.ClearCommands();
			
			foreach(ReplayRecordItem item in _currentRecordingItemList)
			{
				var command = new ReplayCommandItem();
				command.logType      	= item.logType;
				// Hero ids are replaced by their short H-index; ids not found in heroIdList,
				// including empty ones, pass through unchanged.
				command.id           	= GetHeroIndexedId(item.entityId);
				command.targetId		= GetHeroIndexedId(item.targetId);
				command.timeInSeconds	= item.timeStamp - startTime;
				command.metadata     	= item.metadata;

				ReplayCommandBase replayCommand = ReplayCommandFactory.CreateCommand(command);

				_currentData.AddCommand(replayCommand);
			}
		}

		string serializedData = _currentData.Serialize();
		byte[] encodedData = Encode(serializedData);

		// The output is the serialized record, deflated as UTF-8 text by Encode and then
		// Base64-encoded; GetReplayData undoes these steps in reverse order.
		serializedReplayRecordingData = Convert.ToBase64String(encodedData);
	}

	/// <summary>
	/// In the editor only, writes the debug serialization of the given data to a local text file.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void CheckSerializedReplayData(ReplayRecordData data)
	{
		string serializedData = data.DebugSerialize();

		File.WriteAllText("c:/temp/serializedReplayData.txt", serializedData);
	}

	string GetHeroIndexedId(string id)
	{
		if (_currentData.heroIdList.ContainsKey(id))
			return _currentData.heroIdList[id];
		else
			return id;
	}

	/// <summary>
	/// Expects text that is already inflated; GetReplayData is the entry point for Base64 input.
	/// </summary>
	public ReplayData GetReplayRecordedData(string contents)
	{
		ReplayRecordData record = new ReplayRecordData();

		record.Deserialize(contents);
		
		return new ReplayData(record);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void CheckDeserializedReplayData(ReplayRecordData data)
	{
		string serializedData = data.DebugSerialize();
		
		File.WriteAllText("c:/temp/deserializedReplayData.txt", serializedData);
	}

	public ReplayData GetReplayData(string contents)
	{
		// An empty string returns null; any other input must be valid Base64, or FromBase64String
		// throws FormatException.
		if(contents.Length == 0)
		{
			return null;
		}

		byte[] encodedData = Convert.FromBase64String(contents);
		string decodedData = Decode(encodedData);

		return GetReplayRecordedData(decodedData);
	}
	
	private byte[] Encode(string input)
	{
		using (var ms = new MemoryStream())
		{
			using (var os = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(ms))
			{
				using (var sw = new StreamWriter(os, Encoding.UTF8))
				{
					sw.Write(input);
				}
			}
			
			// The array is read only after the writer and deflater blocks have been disposed, so
			// every pending compressed byte has been written to ms.
			return ms.ToArray();
		}
	}
	
	private string Decode(byte[] input)
	{
		// Null or empty input returns an empty string without creating the inflater.
		if (input == null || input.Length == 0)
			return string.Empty;
		
		using (MemoryStream ms = new MemoryStream(input))
		using (ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream inflateStream = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(ms))
		using (var sr = new StreamReader(inflateStream, Encoding.UTF8))
		{
			return sr.ReadToEnd();
		}
	}

	/// <summary>
	/// Clears only the Base64 output; _currentData and the item list are kept.
	/// </summary>
	public void FlushSerialziedData()
	{
		serializedReplayRecordingData = null;
	}

	private Dictionary<string, object> SerializeGuildBuff(GuildData guildData)
	{
		// Returns null unless the guild has at least one active buff.
		if(guildData != null && guildData.activeBuffList != null && guildData.activeBuffCount > 0)
		{
			Dictionary<string, object> decodable = new Dictionary<string, object>();

			foreach(var buffs in guildData.activeBuffList)
			{
				Dictionary<string, object> decodableBuff = new Dictionary<string, object>();

				// Walking the enum instead of buffValues puts each buff's entries in enum
				// declaration order; only types present in buffValues are written, keyed by enum
				// name.
				foreach(var effect in Enum.GetValues(typeof(GuildBuffTable.GuildBuffType)))
				{
					GuildBuffTable.GuildBuffType buffType = (GuildBuffTable.GuildBuffType)effect;
					
					if(!buffs.buffValues.ContainsKey(buffType))
					{
						continue;
					}

					decodableBuff.Add(buffType.ToString(), buffs.buffValues[buffType]);
				}

				// Two active buffs with the same troopType make this Add throw ArgumentException.
				decodable.Add(buffs.troopType.ToString(), decodableBuff);
			}

			return decodable;
		}

		return null;
	}
}
