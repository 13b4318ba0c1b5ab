/*
 * Decodes one static building definition, about thirty fields in all. Each field is read
 * unconditionally from the key of the same name. All are int except meta, which is a string, and
 * fire_rate, which is a double. StaticFileDAO fills its buildings list from these records.
 */
using Kernys.Bson;

public sealed class StaticBuildingDAO : BaseDAO {

	public int _id;
	public int type;
	public int level;
	public int name_id;
	public int desc_id;
	public string meta;
	
	public int slots;
	
	public int cost_iron;
	public int cost_banana;
	public int cost_oxygen;
	public int cost_energy;
	public int cost_jewels;
	public int cost_bitfield;
	
	public int capacity_type;
	public int capacity;
	public int production_rate;
	
	public int shop_category;
	
	public int crystal_red_fx;
	public int crystal_blue_fx;
	public int crystal_green_fx;
	
	public int next_building_ref;
	
	public int hitpoints;
	
	public int shield;
	
	public int damage;
	public int damage_type_ref;
	public int damage_radius;
	public int range;
	public double fire_rate;

	public int crystal_red_fx_percent_per_lvl;
	public int crystal_green_fx_percent_per_lvl;
	public int crystal_blue_fx_percent_per_lvl;

	public StaticBuildingDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		_id = (int)obj["_id"];
		type = (int)obj["type"];
		level = (int)obj["level"];
		name_id = (int)obj["name_id"];
		desc_id = (int)obj["desc_id"];
		// Meta is the only string field in this class.
		meta = (string)obj["meta"];
		
		slots = (int)obj["slots"];
		
		// There are six cost columns. Their names (jewels, bitfield) differ from the resource
		// fields in CreditDAO.
		cost_iron = (int)obj["cost_iron"];
		cost_banana = (int)obj["cost_banana"];
		cost_oxygen = (int)obj["cost_oxygen"];
		cost_energy = (int)obj["cost_energy"];
		cost_jewels = (int)obj["cost_jewels"];
		cost_bitfield = (int)obj["cost_bitfield"];
		
		capacity_type = (int)obj["capacity_type"];
		capacity = (int)obj["capacity"];
		production_rate = (int)obj["production_rate"];
		
		shop_category = (int)obj["shop_category"];
		
		// The three crystal_*_fx values and the three crystal_*_fx_percent_per_lvl values are
		// separate keys, each read independently. The order of the reads does not matter.
		crystal_red_fx = (int)obj["crystal_red_fx"];
		crystal_blue_fx = (int)obj["crystal_blue_fx"];
		crystal_green_fx = (int)obj["crystal_green_fx"];
		
		next_building_ref = (int)obj["next_building_ref"];
		
		hitpoints = (int)obj["hitpoints"];
		shield = (int)obj["shield"];
		
		damage = (int)obj["damage"];
		damage_type_ref = (int)obj["damage_type_ref"];
		damage_radius = (int)obj["damage_radius"];
		range = (int)obj["range"];
		// Fire_rate is read with a double cast, so a fractional value survives decoding.
		fire_rate = (double)obj["fire_rate"];
		
		// The colour order here (red, green, blue) differs from the order above. This has no
		// effect, since each key is matched by name.
		crystal_red_fx_percent_per_lvl = (int)obj["crystal_red_fx_percent_per_lvl"];
		crystal_green_fx_percent_per_lvl = (int)obj["crystal_green_fx_percent_per_lvl"];
		crystal_blue_fx_percent_per_lvl = (int)obj["crystal_blue_fx_percent_per_lvl"];
	}
}
