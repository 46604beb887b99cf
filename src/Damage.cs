/*
 * Builds the static cost and damage tables for 19 tower levels when BuildArray runs. The tables
 * come from per-level upgrade prices: either the instance's upgrades array or a built-in default.
 * Awake stores the scene instance in the static damage field, so BuildArray should run after that
 * Awake if custom upgrades are meant to apply. The result is three static tables: towerCost,
 * attackInterval, and damageMatrix, which is seven rows of numTowers entries laid end to end.
 */
using UnityEngine;
using System;
using UnityScript.Lang;
using Boo.Lang;

[Serializable]
public class Damage : MonoBehaviour
{
	public static float vul = 4;
	public static float relVulCold = 2;
	public static float res = 0.1f;
	public static float costPow = 0.96f;
	public static int electricA = 16;
	public static int electricB = 17;
	public static int electricC = 18;
	public int[] upgrades;
	public bool useDefault = true;
	public static Damage damage;
	
	public static int[] towerCost;
	public static int[] upgradeCost;	
	public static int[] damageMatrix;
	public static float[] attackInterval;
	
	public void  Awake()
	{
		damage = this;
	}
	
	public static void  BuildArray()
	{
		UnityScript.Lang.Array table = null;
		var i = 0;
		// Custom prices are used only when an instance exists, its array length equals numTowers,
		// and useDefault is false; otherwise the default table below applies.
		if ((((damage) && (damage.upgrades.Length == sceneControllerScript.numTowers)) && !damage.useDefault)) {
			upgradeCost = damage.upgrades;
		}
		else {
			table = new UnityScript.Lang.Array(new object[] {5, 60, 600, 6000, 10, 100, 1000, 35, 350, 3500, 50, 500, 5000, 20, 200, 2000, 25, 250, 2500});
			upgradeCost = (int[])table.ToBuiltin(typeof(int));
		}
		// Prices add up within each tower line: indices 0-3 form one line of four levels, then
		// 4-6, 7-9, 10-12, 13-15 and 16-18. With the defaults, towerCost[1] = 60 + 5 = 65 and
		// towerCost[2] = 665. The fixed indices here and the 19-entry tables below need numTowers
		// to be exactly 19.
		towerCost = new int[sceneControllerScript.numTowers];
		towerCost[0] = upgradeCost[0];
		towerCost[1] = upgradeCost[1] + towerCost[0];
		towerCost[2] = upgradeCost[2] + towerCost[1];
		towerCost[3] = upgradeCost[3] + towerCost[2];
		towerCost[4] = upgradeCost[4];
		towerCost[5] = upgradeCost[5] + towerCost[4];
		towerCost[6] = upgradeCost[6] + towerCost[5];
		towerCost[7] = upgradeCost[7];
		towerCost[8] = upgradeCost[8] + towerCost[7];
		towerCost[9] = upgradeCost[9] + towerCost[8];
		towerCost[10] = upgradeCost[10];
		towerCost[11] = upgradeCost[11] + towerCost[10];
		towerCost[12] = upgradeCost[12] + towerCost[11];
		towerCost[13] = upgradeCost[13];
		towerCost[14] = upgradeCost[14] + towerCost[13];
		towerCost[15] = upgradeCost[15] + towerCost[14];
		towerCost[16] = upgradeCost[16];
		towerCost[17] = upgradeCost[17] + towerCost[16];
		towerCost[18] = upgradeCost[18] + towerCost[17];
		table = new UnityScript.Lang.Array(new object[] {1, 1, 1, 1, 8, 8, 8, 1.99f, 1.99f, 1.99f, 5, 5, 5, 2, 2, 2, 0.333f, 0.333f, 0.333f});
		var divTable = (float[])table.ToBuiltin(typeof(float));
		table = new UnityScript.Lang.Array(new object[] {1, 1, 1, 1, 3, 3, 3, 0.2f, 0.2f, 0.2f, 8, 8, 8, 5, 5, 5, 0.2f, 0.2f, 0.2f});
		attackInterval = (float[])table.ToBuiltin(typeof(float));
		// Row 0 is base damage: the level's extra cost over towerCost[0] is damped by costPow,
		// scaled by attackInterval and divided by divTable. For index 1 with defaults: 5 + 60^0.96
		// ≈ 55.9, which GameRounding turns into 55.
		var matrix = new UnityScript.Lang.Array();
		for (i = 0; i < sceneControllerScript.numTowers; i = i + 1) {
			var levelCost = towerCost[0] + Mathf.Pow((towerCost[i] - towerCost[0]), costPow);
			matrix.Add(RenteRa.GameRounding(levelCost*attackInterval[i]/divTable[i]));
		}
		// Each later row multiplies the row-0 entry of every tower by vul for the towers listed as
		// vulnerable in that row, and by res for the rest. A base of 5 times res is 0.5, which
		// GameRounding raises to 1.
		table = new UnityScript.Lang.Array(new object[] {res, res, res, res, res, res, res, vul, vul, vul, res, res, res, res, res, res, res, res, res});
		for (i = 0; i < sceneControllerScript.numTowers; i = i + 1)
			matrix.Add(RenteRa.GameRounding((int)matrix[i] * (float)table[i]));
		table = new UnityScript.Lang.Array(new object[] {res, res, res, res, relVulCold*vul, relVulCold*vul, relVulCold*vul, res, res, res, res, res, res, res, res, res, res, res, res});
		for (i = 0; i < sceneControllerScript.numTowers; i = i + 1)
			matrix.Add(RenteRa.GameRounding((int)matrix[i] * (float)table[i]));
		table = new UnityScript.Lang.Array(new object[] {res, res, res, res, res, res, res, res, res, res, vul, vul, vul, res, res, res, res, res, res});
		for (i = 0; i < sceneControllerScript.numTowers; i = i + 1)
			matrix.Add(RenteRa.GameRounding((int)matrix[i] * (float)table[i]));
		table = new UnityScript.Lang.Array(new object[] {res, res, res, res, res, res, res, res, res, res, res, res, res, res, res, res, vul, vul, vul});
		for (i = 0; i < sceneControllerScript.numTowers; i = i + 1)
			matrix.Add(RenteRa.GameRounding((int)matrix[i] * (float)table[i]));
		table = new UnityScript.Lang.Array(new object[] {res, res, res, res, res, res, res, res, res, res, res, res, res, vul, vul, vul, res, res, res});
		for (i = 0; i < sceneControllerScript.numTowers; i = i + 1)
			matrix.Add(RenteRa.GameRounding((int)matrix[i] * (float)table[i]));
		table = new UnityScript.Lang.Array(new object[] {vul, vul, vul, vul, res, res, res, res, res, res, res, res, res, res, res, res, res, res, res});
		for (i = 0; i < sceneControllerScript.numTowers; i = i + 1)
			matrix.Add(RenteRa.GameRounding((int)matrix[i] * (float)table[i]));	
		// Flattened row-major, so the entry for row r and tower i is at r * numTowers + i.
		damageMatrix = (int[])matrix.ToBuiltin(typeof(int));
	}
}
