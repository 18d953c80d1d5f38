/*
 * Turns one row of a skill data table into a typed parameter object, with one SkillCommonTable
 * subclass for each kind of skill. Each class has a static Create factory that returns a new
 * instance typed as the base class. The caller then calls Parse on it. Each Parse override runs
 * base.Parse first and then reads its own named columns from the same row. Blank cells become 0,
 * and decimals are read with the invariant culture. Most overrides end by using the current desc
 * as a composite format template and replacing desc with the filled-in text, so the arguments
 * passed here must match the template's placeholders.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Bg;

namespace Player.Skill 
{
  //데미지 효과 주는 스킬들
  public class SkillDamageOnEffectTable : SkillCommonTable
  {
    public float startDamage;
    public float endDamage;

    /// <summary>
    /// Reads the shared columns through base.Parse, then startDamage and endDamage. A blank cell
    /// gives 0. Text that is not a number makes Convert.ToSingle throw FormatException, which stops
    /// parsing of the whole row.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "startDamage", true);
      // InvariantCulture makes a cell such as 1.5 parse as one and a half even on a device whose
      // locale uses a comma as the decimal separator.
      this.startDamage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "endDamage", true);
      this.endDamage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // {0} receives the localized string found under the skillDamageDesc key. Neither damage
      // value is passed, so a template that refers to {1} makes string.Format throw
      // FormatException.
      desc = string.Format(this.desc, LocalizationSystem.LocalizationTable.instance.GetString(skillDamageDesc));
    }

    /// <summary>
    /// Returns a new, unparsed instance typed as the shared base, so a caller can build the right
    /// subclass and then fill it through Parse.
    /// </summary>
    public static SkillCommonTable Create()
    {
      return new SkillDamageOnEffectTable();
    }
  }
   //데미지 도트 효과 주는 스킬들
  public class SkillDotDamageOnEffectTable : SkillCommonTable
  {
    public float interval;
    public float damage;

    /// <summary>
    /// Unlike most tables here, this one reads lifeTime itself. The value overwrites whatever the
    /// inherited field held after base.Parse, and a blank cell sets it to 0 rather than keeping the
    /// earlier value.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "lifeTime", true);
      this.lifeTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "interval", true);
      this.interval = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "damage", true);
      this.damage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // {0} is this row's lifeTime and {1} is the localized damage text. interval and damage are
      // parsed but are not placed in the description.
      desc = string.Format(this.desc, lifeTime, LocalizationSystem.LocalizationTable.instance.GetString(skillDamageDesc));
    }

    public static SkillCommonTable Create()
    {
      return new SkillDotDamageOnEffectTable();
    }
  }
  
  
  //광폭화 공격 증가 스킬
  public class SkillFuryAuraTable : SkillCommonTable
  {
    public BgType bgType; //해당 배경에서만 적용되게//enum이라 spot으로 받아온다음 변경
    public float damageIncreaseRate; //데미지 증가 비율
    public float range; //효과 범위 -1이면 무제한
    /// <summary>
    /// Reads bgType before the numeric columns, so a bad enum name fails the row before any rate or
    /// range is stored.
    /// </summary>
    public override void  Parse(Table table, int row)
    {
      base.Parse(table, row);
      // The cell is upper-cased before Enum.Parse, so lower- or mixed-case text matches an
      // upper-case member name. A blank or unknown name makes Enum.Parse throw ArgumentException,
      // and a null value would fail at ToUpper.
      bgType = (BgType)System.Enum.Parse(typeof(BgType), table.GetValue(row, "bgType", true).ToUpper());
      
      string value;
      value = table.GetValue(row, "damageIncreaseRate", true);
      this.damageIncreaseRate = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // Shows the rate as a percentage. A damageIncreaseRate of 0.5 appears as 50 in {0}.
      desc = string.Format(this.desc, damageIncreaseRate*100);
    }

    public static SkillCommonTable Create()
    {
      return new SkillFuryAuraTable();
    }
    
  }
  
  public class SkillHealAuraTable : SkillCommonTable
  {
    public float timeBetweenPulses; //힐간 간격
    public float healingPerPulse; //펄스당 회복력
    public float range; //효과 범위
    /// <summary>
    /// Reads pulse spacing, heal amount and range in that order. Only healingPerPulse reaches the
    /// description.
    /// </summary>
    public override void  Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "timeBetweenPulses", true);
      this.timeBetweenPulses = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "healingPerPulse", true);
      this.healingPerPulse = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // {0} receives the raw healingPerPulse with no percentage scaling, so a cell of 15 shows as
      // 15.
      desc = string.Format(this.desc, healingPerPulse);
    }

    public static SkillCommonTable Create()
    {
      return new SkillHealAuraTable();
    }
  }
  
  /// <summary>
  /// Reads the same two columns and builds desc the same way as SkillDamageOnEffectTable. Only the
  /// concrete type returned by Create differs.
  /// </summary>
  public class SkillHeroDamageOnEffectTable : SkillCommonTable
  {
    public float startDamage;
    public float endDamage;

    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "startDamage", true);
      this.startDamage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "endDamage", true);
      this.endDamage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      desc = string.Format(this.desc, LocalizationSystem.LocalizationTable.instance.GetString(skillDamageDesc));
    }

    public static SkillCommonTable Create()
    {
      return new SkillHeroDamageOnEffectTable();
    }
  }
  
  //광선 프리팹하나로 관리하기 위한 테이블
  public class SkillHeroDamageStraightTable : SkillCommonTable
  {
    public float moveDuration; //이동 지속 시간
    public float moveDamageInterval; //다음 판정까지 대기 시간
    public float moveDamage; //판정한애한테 들어가는 데미지
    /// <summary>
    /// The three stay fields are read from columns named like the three move fields and follow the
    /// same blank-to-0 rule.
    /// </summary>
    public float stayDuration;
    public float stayDamageInterval;
    public float stayDamage;
    public float range;
    public float skillScale; //스킬 크기
    
    /// <summary>
    /// Reads eight float columns in declaration order. No value depends on another, so the reading
    /// order does not affect the result.
    /// </summary>
    public override void Parse(Table table, int row)
    {
    
      base.Parse(table, row);
      string value;
      value = table.GetValue(row, "moveDuration", true);
      this.moveDuration = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "moveDamageInterval", true);
      this.moveDamageInterval = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "moveDamage", true);
      this.moveDamage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "stayDuration", true);
      this.stayDuration = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "stayDamageInterval", true);
      this.stayDamageInterval = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "stayDamage", true);
      this.stayDamage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "skillScale", true);
      // A blank skillScale cell also yields 0, so a row has to set it to get a nonzero scale.
      this.skillScale = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      // {0} gets the localized damage text. None of the eight parsed numbers appear in the
      // description.
      desc = string.Format(this.desc, LocalizationSystem.LocalizationTable.instance.GetString(skillDamageDesc));
    }

    public static SkillCommonTable Create()
    {
      return new SkillHeroDamageStraightTable();
    }
  }
  
  public class SkillHeroWallBreakOnEffectTable : SkillCommonTable
  {
    public int damage; //벽파괴 공격
    public int factor; //벽 체력에 곱해지는 계수

    /// <summary>
    /// Both values are integers and are parsed without a culture argument. A decimal cell such as
    /// 1.5 makes Convert.ToInt32 throw FormatException instead of rounding.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "damage", true);
      this.damage = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      value = table.GetValue(row, "factor", true);
      this.factor = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);

      // {0} gets the localized damage text. damage and factor are not shown.
      desc = string.Format(this.desc, LocalizationSystem.LocalizationTable.instance.GetString(skillDamageDesc));
    }

    public static SkillCommonTable Create()
    {
      return new SkillHeroWallBreakOnEffectTable();
    }
  }
  
  public class SkillPercentDamageOnEffectTable : SkillCommonTable
  {
    public float dmgPercent; //데미지 퍼센트

    /// <summary>
    /// Reads a single percentage column and builds the usual damage description.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "dmgPercent", true);
      // dmgPercent is stored exactly as written, with no 0.01 scaling, unlike reflectRatio in
      // SkillReflectDamageTable. A cell of 30 stays 30.
      this.dmgPercent = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      desc = string.Format(this.desc, LocalizationSystem.LocalizationTable.instance.GetString(skillDamageDesc));
    }

    public static SkillCommonTable Create()
    {
      return new SkillPercentDamageOnEffectTable();
    }
    
  }
  
  public class SkillRadialClockworkBombTable : SkillCommonTable
  {
    public float damage; //폭발설정
    public float hpRatioForSize; //체력에 따른 크기 증가 비율
    public float minimumRange; //체력에 따른 크기 증가 최소 단위
    public float maximumRange; //체력에 따른 크기 증가 최대 단위
    public float maximumSize; //체력에 따른 크기 증가 최대 범위
    /// <summary>
    /// These two declarations hide the inherited lifeTime and coolTime. Parse fills the fields
    /// declared here, while code that reads the object through a SkillCommonTable reference sees
    /// the base members instead.
    /// </summary>
    public float lifeTime; //폭발설정
    public float coolTime; //폭발설정

    /// <summary>
    /// Reads all seven columns but builds no description, so desc keeps whatever base.Parse left
    /// there.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value = string.Empty;

      // minimumRange is read first, but none of these values depends on another, so the order is
      // free.
      value = table.GetValue(row, "minimumRange", true);
      this.minimumRange = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "damage", true);
      this.damage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "hpRatioForSize", true);
      this.hpRatioForSize = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "maximumRange", true);
      this.maximumRange = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "maximumSize", true);
      this.maximumSize = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "lifeTime", true);
      // Because of the hiding above, this assignment and the coolTime one below write the fields
      // of this class, not the base ones.
      this.lifeTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "coolTime", true);
      this.coolTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialClockworkBombTable();
    }
  }
  
  public class SkillRadialDamageUpTable : SkillCommonTable
  {
    public float damageIncreaseRate; //데미지 강화 비율
    public float range; //효과 범위
    /// <summary>
    /// Reads a rate and a range, then fills the description with a duration and a percentage.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "damageIncreaseRate", true);
      this.damageIncreaseRate = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      // {0} is lifeTime, which this method does not read, so it holds the value left by
      // base.Parse. {1} is the rate as a percent, for example 0.25 gives 25.
      desc = string.Format(this.desc, this.lifeTime, damageIncreaseRate*100);
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialDamageUpTable();
    }
    
  }
  
  public class SkillRadialFreezeTable : SkillCommonTable
  {
    public float freezeRange; //적 활동 제한 범위
    /// <summary>
    /// Reads only freezeRange beyond the shared columns.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "freezeRange", true);
      this.freezeRange = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // Only lifeTime is shown. freezeRange is parsed but is not placed in the text.
      desc = string.Format(this.desc, this.lifeTime);
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialFreezeTable();
    }
    
  }
  
  public class SkillRadialHealTable : SkillCommonTable
  {
    public float timeBetweenPulses; //힐간 간격
    public float healingPerPulse; //펄스당 회복력
    public float range; //효과 범위
    /// <summary>
    /// Reads the same three columns and builds the same description as SkillHealAuraTable.
    /// </summary>
    public override void  Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "timeBetweenPulses", true);
      this.timeBetweenPulses = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "healingPerPulse", true);
      this.healingPerPulse = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      desc = string.Format(this.desc, healingPerPulse);
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialHealTable();
    }
    
  }
  
  public class SkillRadialImmortalTable : SkillCommonTable
  {
    public float range;
    /// <summary>
    /// range has no blank check here. An empty cell goes straight to Convert.ToSingle, which throws
    /// FormatException for an empty string, so every row of this kind must set range.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "range", true);
      this.range = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // {0} is the lifeTime inherited from the base state. range does not appear in the text.
      desc = string.Format(this.desc, this.lifeTime);
    }
    public static SkillCommonTable Create()
    {
      return new SkillRadialImmortalTable();
    }
  }
  
  public class SkillRadialInvisibleTable : SkillCommonTable //투명
  {
    public float range;
    /// <summary>
    /// Same rule as SkillRadialImmortalTable: range is required, because an empty string passed to
    /// Convert.ToSingle throws FormatException.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "range", true);
      this.range = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      desc = string.Format(this.desc, this.lifeTime);
    }
    public static SkillCommonTable Create()
    {
      return new SkillRadialInvisibleTable();
    }
  }
  
  public class SkillRadialJumpWallTable : SkillCommonTable
  {
    public float range;
    /// <summary>
    /// Reads range and then its own coolTime, replacing the inherited cooldown.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "coolTime", true);
      // A blank coolTime cell sets the inherited field to 0 rather than keeping the value
      // base.Parse produced.
      this.coolTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      // {0} is lifeTime. Neither range nor coolTime is shown.
      desc = string.Format(this.desc, this.lifeTime);
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialJumpWallTable();
    }
  }
  
  public class SkillRadialRandomSampleDamageTable : SkillCommonTable
  {
    public float range; //발동 범위
    public float hitRange; //실제 타격 범위 (입자 효과)
    public float damagePerHit; //타격당 데미지
    public int totalHit; //전체 타격 횟수
    public float effectTime; //이펙트 유지 시간
    public float damageDelay; //타격간 간격
    public string spotEffectAudioId; //적지에 도달했다는 사운드
    public float spotEffectAudioDelayTime; //적지에 도달했다는 사운드 지연 시간
    /// <summary>
    /// Reads eight columns for an area that is hit several times, then builds the usual damage
    /// description.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value = string.Empty;

      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "hitRange", true);
      this.hitRange = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "damagePerHit", true);
      this.damagePerHit = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "totalHit", true);
      // totalHit is an integer column, so a decimal cell throws FormatException.
      this.totalHit = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      value = table.GetValue(row, "effectTime", true);
      this.effectTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "damageDelay", true);
      this.damageDelay = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      // The audio id is stored exactly as GetValue returns it, with no blank-to-default step,
      // unlike the numeric fields around it.
      this.spotEffectAudioId = table.GetValue(row, "spotEffectAudioId", true);
      value = table.GetValue(row, "spotEffectAudioDelayTime", true);
      this.spotEffectAudioDelayTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      desc = string.Format(this.desc, LocalizationSystem.LocalizationTable.instance.GetString(skillDamageDesc));
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialRandomSampleDamageTable();
    }
  }
  
  public class SkillRadialRandomSummonTable : SkillCommonTable
  {
    public float range;
    public float summonDelay;
    public float troopLifeTime;
    public int troopTotalCount;
    /// <summary>
    /// Maps a troop ID to its count and is filled only by ParseSummonableTroop. The dictionary is
    /// created once per instance, so a second Parse call on the same object adds to the existing
    /// entries.
    /// </summary>
    public Dictionary<int, int> summonableTroops = new Dictionary<int, int>();

    /// <summary>
    /// Reads range, delay, total count and coolTime, then clamps troopLifeTime against coolTime and
    /// collects up to three troop pairs.
    /// </summary>
    public override void Parse(Table table, int row)
    {

      base.Parse(table, row);
      string value = string.Empty;

      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "summonDelay", true);
      this.summonDelay = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "troopTotalCount", true);
      this.troopTotalCount = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      // coolTime is read before troopLifeTime because the clamp below needs this row's cooldown,
      // not the one inherited from base.Parse.
      value = table.GetValue(row, "coolTime", true);
      this.coolTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      value = table.GetValue(row, "troopLifeTime", true);
      this.troopLifeTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      // Keeps the troop lifetime within 0 and the cooldown. With coolTime 8, a troopLifeTime of 12
      // becomes 8 and -3 becomes 0. A blank coolTime cell is 0, which forces troopLifeTime to 0.
      troopLifeTime = Mathf.Clamp(this.troopLifeTime, 0, this.coolTime);

      // Builds the column names troop1/troop1Count, troop2/troop2Count and troop3/troop3Count for
      // i equal to 1, 2 and 3.
      for (int i = 1; i < 4; i++)//최대 3종류 부하 소환
      {
        string troopKey = "troop" + i.ToString();
        string troopCountKey = troopKey + "Count";
        ParseSummonableTroop(table, row, troopKey, troopCountKey);
      }

      // {0} is troopTotalCount, which is read from its own column. Nothing here compares it with
      // the per-troop counts in summonableTroops.
      desc = string.Format(this.desc, troopTotalCount);
    }

    /// <summary>
    /// Reads one ID and count pair from the row and adds it to summonableTroops unless the ID is
    /// missing.
    /// </summary>
    private void ParseSummonableTroop(Table table, int row, string troopKey, string troopCountKey)
    {
      string value = table.GetValue(row, troopKey, true);
      int troopID = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      value = table.GetValue(row, troopCountKey, true);
      int troopCount = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);

      // A blank or 0 ID cell skips the pair even if a count is given. A valid ID with a blank
      // count is stored with count 0.
      if (troopID == 0)
        return;

      // Dictionary.Add throws ArgumentException when two slots name the same troop ID, so each ID
      // may appear at most once per row.
      this.summonableTroops.Add(troopID, troopCount);
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialRandomSummonTable();
    }
  }
  
  public class SkillRadialSuicideBombTable : SkillCommonTable
  {
    public string auraPath; //폭발 설정(정적)
    public string bombPath; //폭발 설정
    public float damage; //폭발 설정
    public int range; //폭발 설정

    /// <summary>
    /// Reads damage and range as numbers and both paths as raw strings, then shows damage as a
    /// whole percentage.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "damage", true);
      this.damage = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      // range is declared as an int here, so a decimal cell such as 2.5 makes Convert.ToInt32
      // throw FormatException.
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      // Both paths are stored exactly as GetValue returns them, with no blank check.
      this.auraPath = table.GetValue(row, "auraPath", true);
      this.bombPath = table.GetValue(row, "bombPath", true);

      // The cast truncates toward zero. A damage of 0.125 gives 12.5, which shows as 12, and 1.5
      // shows as 150.
      desc = string.Format(this.desc, (int)(damage * 100));
    }

    public static SkillCommonTable Create()
    {
      return new SkillRadialSuicideBombTable();
    }
  }
  
  public class SkillRangeAuraTable : SkillCommonTable
  {
    public float rangeMultiplier;
    public float range;
    /// <summary>
    /// Reads a multiplier and a range, then shows the multiplier as a percentage.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "rangeMultiplier", true);
      this.rangeMultiplier = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      // A rangeMultiplier of 0.25 appears as 25 in {0}.
      desc = string.Format(this.desc, this.rangeMultiplier*100);
    }

    public static SkillCommonTable Create()
    {
      return new SkillRangeAuraTable();
    }
    
  }
  
  public class SkillReflectDamageTable : SkillCommonTable
  {
    public float reflectRatio;
    /// <summary>
    /// The table stores the reflect amount as a percentage in a column named ratio, not
    /// reflectRatio.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;

      value = table.GetValue(row, "ratio", true);
      // Converts the percent cell to a fraction. A cell of 25 becomes 0.25, and a blank cell gives
      // 0 before the multiplication.
      this.reflectRatio = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) * 0.01f;

      // Scales the fraction back for display, so the cell value 25 reappears as 25 in {0}.
      desc = string.Format(this.desc, reflectRatio * 100);
    }

    public static SkillCommonTable Create()
    {
      return new SkillReflectDamageTable();
    }
  }
  
  public class SkillShieldAuraTable : SkillCommonTable
  {
    public float damageReductionRate; //데미지 감소 비율
    public float range; //효과 범위
    /// <summary>
    /// Reads a reduction rate and range, then shows the rate as a percentage.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "damageReductionRate", true);
      this.damageReductionRate = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // A damageReductionRate of 0.5 appears as 50 in {0}.
      desc = string.Format(this.desc, damageReductionRate*100);
    }

    public static SkillCommonTable Create()
    {
      return new SkillShieldAuraTable();
    }
    
  }
  
  public class SkillStealAuraTable : SkillCommonTable
  {
    public float damageIncreaseRate; //데미지 증가 비율
    public float range; //효과 범위
    /// <summary>
    /// Reads a damage rate and range with the same percentage display as SkillFuryAuraTable, but
    /// without a background column.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "damageIncreaseRate", true);
      this.damageIncreaseRate = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      desc = string.Format(this.desc, damageIncreaseRate*100);
    }

    public static SkillCommonTable Create()
    {
      return new SkillStealAuraTable();
    }
    
  }
  
  public class SkillSteampackAuraTable : SkillCommonTable //증기부대원 : 범위 이동속도 증가
  {
    public float movementSpeedIncreaseRate;
    public float attackIntervalWithdrawRate;
    public float range;
    /// <summary>
    /// Reads two rates and a range, then builds a description from the movement rate alone.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "movementSpeedIncreaseRate", true);
      this.movementSpeedIncreaseRate = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "attackIntervalWithdrawRate", true);
      this.attackIntervalWithdrawRate = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

      // Only movementSpeedIncreaseRate appears, as a percentage. attackIntervalWithdrawRate is
      // parsed but is not shown.
      desc = string.Format(this.desc, movementSpeedIncreaseRate*100);
    }

    public static SkillCommonTable Create()
    {
      return new SkillSteampackAuraTable();
    }
    
  }
  
  public class SkillSuicideBombAuraTable : SkillCommonTable
  {
    public float range; //감지 범위
    public float explosionRange; //폭발 범위
    /// <summary>
    /// Reads a detection range and an explosion range and builds no description, so desc keeps
    /// whatever base.Parse left there.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "explosionRange", true);
      this.explosionRange = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public static SkillCommonTable Create()
    {
      return new SkillSuicideBombAuraTable();
    }
  }
  
  public class SkillSummonStampedingBombTable : SkillCommonTable
  {
    public float range;
    public float summonDelay;
    public int summonCount;
    public int troopId;
    /// <summary>
    /// Reads range, delay, count, its own coolTime and a single troop ID, then shows the summon
    /// count.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "summonDelay", true);
      this.summonDelay = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "summonCount", true);
      this.summonCount = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      value = table.GetValue(row, "coolTime", true);
      // coolTime overwrites the inherited value, and a blank cell sets it to 0.
      this.coolTime = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "troopId", true);
      // troopId is an integer column. A blank cell gives 0, and this method does not reject that
      // value.
      this.troopId = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);

      // {0} is summonCount. The delay, range and troop ID are not shown.
      desc = string.Format(this.desc, summonCount);
    }

    public static SkillCommonTable Create()
    {
      return new SkillSummonStampedingBombTable();
    }
  }
  
  public class SkillSummonTroopAuraTable : SkillCommonTable
  {
    public int troopId; //부하 id
    public float range; //부하 활동 범위
    public float summonInterval; //소환 간격
    public int summonCount;
    public int maxSummonCount;
    /// <summary>
    /// Reads a troop ID, range, interval and two counts, then shows the interval and the cap.
    /// </summary>
    public override void Parse(Table table, int row)
    {
      base.Parse(table, row);
      string value;
      
      value = table.GetValue(row, "troopId", true);
      this.troopId = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      value = table.GetValue(row, "range", true);
      this.range = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "summonInterval", true);
      this.summonInterval = string.IsNullOrEmpty(value) ? 0 : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
      value = table.GetValue(row, "summonCount", true);
      this.summonCount = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
      value = table.GetValue(row, "maxSummonCount", true);
      this.maxSummonCount = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);

      // {0} receives summonInterval and {1} receives maxSummonCount. summonCount is parsed but is
      // not placed in the text.
      desc = string.Format(this.desc, this.summonInterval, maxSummonCount);
    }

    public static SkillCommonTable Create()
    {
      return new SkillSummonTroopAuraTable();
    }
  }
}
