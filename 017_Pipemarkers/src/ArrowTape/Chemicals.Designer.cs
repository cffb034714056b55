namespace Pipemarkers.ArrowTape {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Chemicals {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Chemicals() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Pipemarkers.Standards.ArrowTape.LocalizedResources.Chemicals", typeof(Chemicals).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string _____Psi {
            get {
                return ResourceManager.GetString("_____Psi", resourceCulture);
            }
        }
        
        public static string Acetaldehyde {
            get {
                return ResourceManager.GetString("Acetaldehyde", resourceCulture);
            }
        }
        
        public static string AceticAcid {
            get {
                return ResourceManager.GetString("AceticAcid", resourceCulture);
            }
        }
        
        public static string AceticAnhydride {
            get {
                return ResourceManager.GetString("AceticAnhydride", resourceCulture);
            }
        }
        
        public static string Acetone {
            get {
                return ResourceManager.GetString("Acetone", resourceCulture);
            }
        }
        
        public static string Acetonitrile {
            get {
                return ResourceManager.GetString("Acetonitrile", resourceCulture);
            }
        }
        
        public static string AcetyleneGas {
            get {
                return ResourceManager.GetString("AcetyleneGas", resourceCulture);
            }
        }
        
        public static string Acid {
            get {
                return ResourceManager.GetString("Acid", resourceCulture);
            }
        }
        
        public static string AcidVent {
            get {
                return ResourceManager.GetString("AcidVent", resourceCulture);
            }
        }
        
        public static string AcidWaste {
            get {
                return ResourceManager.GetString("AcidWaste", resourceCulture);
            }
        }
        
        public static string Acrylaldehyde {
            get {
                return ResourceManager.GetString("Acrylaldehyde", resourceCulture);
            }
        }
        
        public static string AcrylicAcid {
            get {
                return ResourceManager.GetString("AcrylicAcid", resourceCulture);
            }
        }
        
        public static string Acrylonitrile {
            get {
                return ResourceManager.GetString("Acrylonitrile", resourceCulture);
            }
        }
        
        public static string Additives {
            get {
                return ResourceManager.GetString("Additives", resourceCulture);
            }
        }
        
        public static string Air {
            get {
                return ResourceManager.GetString("Air", resourceCulture);
            }
        }
        
        public static string AirReturn {
            get {
                return ResourceManager.GetString("AirReturn", resourceCulture);
            }
        }
        
        public static string AirSupply {
            get {
                return ResourceManager.GetString("AirSupply", resourceCulture);
            }
        }
        
        public static string Alcohol {
            get {
                return ResourceManager.GetString("Alcohol", resourceCulture);
            }
        }
        
        public static string Alkali {
            get {
                return ResourceManager.GetString("Alkali", resourceCulture);
            }
        }
        
        public static string AllylAlcohol {
            get {
                return ResourceManager.GetString("AllylAlcohol", resourceCulture);
            }
        }
        
        public static string Allylamine {
            get {
                return ResourceManager.GetString("Allylamine", resourceCulture);
            }
        }
        
        public static string Alum {
            get {
                return ResourceManager.GetString("Alum", resourceCulture);
            }
        }
        
        public static string Ammonia {
            get {
                return ResourceManager.GetString("Ammonia", resourceCulture);
            }
        }
        
        public static string AmmoniaSolution {
            get {
                return ResourceManager.GetString("AmmoniaSolution", resourceCulture);
            }
        }
        
        public static string AnhydrousAmmonia {
            get {
                return ResourceManager.GetString("AnhydrousAmmonia", resourceCulture);
            }
        }
        
        public static string Aniline {
            get {
                return ResourceManager.GetString("Aniline", resourceCulture);
            }
        }
        
        public static string Argon {
            get {
                return ResourceManager.GetString("Argon", resourceCulture);
            }
        }
        
        public static string AsbestosFree {
            get {
                return ResourceManager.GetString("AsbestosFree", resourceCulture);
            }
        }
        
        public static string AsbestosFreeInsulation {
            get {
                return ResourceManager.GetString("AsbestosFreeInsulation", resourceCulture);
            }
        }
        
        public static string AsbestosInsulation {
            get {
                return ResourceManager.GetString("AsbestosInsulation", resourceCulture);
            }
        }
        
        public static string Backwash {
            get {
                return ResourceManager.GetString("Backwash", resourceCulture);
            }
        }
        
        public static string Beer {
            get {
                return ResourceManager.GetString("Beer", resourceCulture);
            }
        }
        
        public static string Benzaldehyde {
            get {
                return ResourceManager.GetString("Benzaldehyde", resourceCulture);
            }
        }
        
        public static string Benzene {
            get {
                return ResourceManager.GetString("Benzene", resourceCulture);
            }
        }
        
        public static string Benzine {
            get {
                return ResourceManager.GetString("Benzine", resourceCulture);
            }
        }
        
        public static string BioGas {
            get {
                return ResourceManager.GetString("BioGas", resourceCulture);
            }
        }
        
        public static string BlackLiquor {
            get {
                return ResourceManager.GetString("BlackLiquor", resourceCulture);
            }
        }
        
        public static string BleachLiquor {
            get {
                return ResourceManager.GetString("BleachLiquor", resourceCulture);
            }
        }
        
        public static string Blowdown {
            get {
                return ResourceManager.GetString("Blowdown", resourceCulture);
            }
        }
        
        public static string BlowerAir {
            get {
                return ResourceManager.GetString("BlowerAir", resourceCulture);
            }
        }
        
        public static string BlowOffWater {
            get {
                return ResourceManager.GetString("BlowOffWater", resourceCulture);
            }
        }
        
        public static string BoilerBlowDown {
            get {
                return ResourceManager.GetString("BoilerBlowDown", resourceCulture);
            }
        }
        
        public static string BoilerFeed {
            get {
                return ResourceManager.GetString("BoilerFeed", resourceCulture);
            }
        }
        
        public static string BoilerFeedWater {
            get {
                return ResourceManager.GetString("BoilerFeedWater", resourceCulture);
            }
        }
        
        public static string BoilerWater {
            get {
                return ResourceManager.GetString("BoilerWater", resourceCulture);
            }
        }
        
        public static string BoronTrichloride {
            get {
                return ResourceManager.GetString("BoronTrichloride", resourceCulture);
            }
        }
        
        public static string BoronTrifluoride {
            get {
                return ResourceManager.GetString("BoronTrifluoride", resourceCulture);
            }
        }
        
        public static string BreathingAir {
            get {
                return ResourceManager.GetString("BreathingAir", resourceCulture);
            }
        }
        
        public static string Brine {
            get {
                return ResourceManager.GetString("Brine", resourceCulture);
            }
        }
        
        public static string Bromomethane {
            get {
                return ResourceManager.GetString("Bromomethane", resourceCulture);
            }
        }
        
        public static string Butane {
            get {
                return ResourceManager.GetString("Butane", resourceCulture);
            }
        }
        
        public static string CarbonDioxide {
            get {
                return ResourceManager.GetString("CarbonDioxide", resourceCulture);
            }
        }
        
        public static string CarbonDisulphide {
            get {
                return ResourceManager.GetString("CarbonDisulphide", resourceCulture);
            }
        }
        
        public static string CarbonMonoxide {
            get {
                return ResourceManager.GetString("CarbonMonoxide", resourceCulture);
            }
        }
        
        public static string CarbonylChloride {
            get {
                return ResourceManager.GetString("CarbonylChloride", resourceCulture);
            }
        }
        
        public static string Category_Acid {
            get {
                return ResourceManager.GetString("Category_Acid", resourceCulture);
            }
        }
        
        public static string Category_Air {
            get {
                return ResourceManager.GetString("Category_Air", resourceCulture);
            }
        }
        
        public static string Category_Alkali {
            get {
                return ResourceManager.GetString("Category_Alkali", resourceCulture);
            }
        }
        
        public static string Category_Black {
            get {
                return ResourceManager.GetString("Category_Black", resourceCulture);
            }
        }
        
        public static string Category_CombustibleFluids {
            get {
                return ResourceManager.GetString("Category_CombustibleFluids", resourceCulture);
            }
        }
        
        public static string Category_CompressedAir {
            get {
                return ResourceManager.GetString("Category_CompressedAir", resourceCulture);
            }
        }
        
        public static string Category_FirePrevention {
            get {
                return ResourceManager.GetString("Category_FirePrevention", resourceCulture);
            }
        }
        
        public static string Category_FireQuenchingFluids {
            get {
                return ResourceManager.GetString("Category_FireQuenchingFluids", resourceCulture);
            }
        }
        
        public static string Category_FireQuenchingMaterials {
            get {
                return ResourceManager.GetString("Category_FireQuenchingMaterials", resourceCulture);
            }
        }
        
        public static string Category_FlammableFluids {
            get {
                return ResourceManager.GetString("Category_FlammableFluids", resourceCulture);
            }
        }
        
        public static string Category_FlammableGas {
            get {
                return ResourceManager.GetString("Category_FlammableGas", resourceCulture);
            }
        }
        
        public static string Category_FlammableLiquid {
            get {
                return ResourceManager.GetString("Category_FlammableLiquid", resourceCulture);
            }
        }
        
        public static string Category_FreshWaterPurified {
            get {
                return ResourceManager.GetString("Category_FreshWaterPurified", resourceCulture);
            }
        }
        
        public static string Category_Gray {
            get {
                return ResourceManager.GetString("Category_Gray", resourceCulture);
            }
        }
        
        public static string Category_IndustrialOxygen {
            get {
                return ResourceManager.GetString("Category_IndustrialOxygen", resourceCulture);
            }
        }
        
        public static string Category_LowHazardGas {
            get {
                return ResourceManager.GetString("Category_LowHazardGas", resourceCulture);
            }
        }
        
        public static string Category_LowHazardLiquid {
            get {
                return ResourceManager.GetString("Category_LowHazardLiquid", resourceCulture);
            }
        }
        
        public static string Category_MaterialsInherentlyHazardous {
            get {
                return ResourceManager.GetString("Category_MaterialsInherentlyHazardous", resourceCulture);
            }
        }
        
        public static string Category_NonFlammableGas {
            get {
                return ResourceManager.GetString("Category_NonFlammableGas", resourceCulture);
            }
        }
        
        public static string Category_NonFlammableLiquid {
            get {
                return ResourceManager.GetString("Category_NonFlammableLiquid", resourceCulture);
            }
        }
        
        public static string Category_OxidizingGasesAndLiquids {
            get {
                return ResourceManager.GetString("Category_OxidizingGasesAndLiquids", resourceCulture);
            }
        }
        
        public static string Category_Oxygen {
            get {
                return ResourceManager.GetString("Category_Oxygen", resourceCulture);
            }
        }
        
        public static string Category_PotableCoolingBoilerFeedAndOtherWater {
            get {
                return ResourceManager.GetString("Category_PotableCoolingBoilerFeedAndOtherWater", resourceCulture);
            }
        }
        
        public static string Category_Pulp {
            get {
                return ResourceManager.GetString("Category_Pulp", resourceCulture);
            }
        }
        
        public static string Category_Purple {
            get {
                return ResourceManager.GetString("Category_Purple", resourceCulture);
            }
        }
        
        public static string Category_Steam {
            get {
                return ResourceManager.GetString("Category_Steam", resourceCulture);
            }
        }
        
        public static string Category_ToxicAndCorrosiveFluids {
            get {
                return ResourceManager.GetString("Category_ToxicAndCorrosiveFluids", resourceCulture);
            }
        }
        
        public static string Category_Water {
            get {
                return ResourceManager.GetString("Category_Water", resourceCulture);
            }
        }
        
        public static string Category_White {
            get {
                return ResourceManager.GetString("Category_White", resourceCulture);
            }
        }
        
        public static string Caustic {
            get {
                return ResourceManager.GetString("Caustic", resourceCulture);
            }
        }
        
        public static string CausticSoda {
            get {
                return ResourceManager.GetString("CausticSoda", resourceCulture);
            }
        }
        
        public static string CelsiusPlaceholder {
            get {
                return ResourceManager.GetString("CelsiusPlaceholder", resourceCulture);
            }
        }
        
        public static string Chemical {
            get {
                return ResourceManager.GetString("Chemical", resourceCulture);
            }
        }
        
        public static string ChemicalFeed {
            get {
                return ResourceManager.GetString("ChemicalFeed", resourceCulture);
            }
        }
        
        public static string ChilledHotWater {
            get {
                return ResourceManager.GetString("ChilledHotWater", resourceCulture);
            }
        }
        
        public static string ChilledWater {
            get {
                return ResourceManager.GetString("ChilledWater", resourceCulture);
            }
        }
        
        public static string ChilledWaterReturn {
            get {
                return ResourceManager.GetString("ChilledWaterReturn", resourceCulture);
            }
        }
        
        public static string ChilledWaterSupply {
            get {
                return ResourceManager.GetString("ChilledWaterSupply", resourceCulture);
            }
        }
        
        public static string ChloratedWater {
            get {
                return ResourceManager.GetString("ChloratedWater", resourceCulture);
            }
        }
        
        public static string ChloricAcid {
            get {
                return ResourceManager.GetString("ChloricAcid", resourceCulture);
            }
        }
        
        public static string Chlorine {
            get {
                return ResourceManager.GetString("Chlorine", resourceCulture);
            }
        }
        
        public static string ChlorineGas {
            get {
                return ResourceManager.GetString("ChlorineGas", resourceCulture);
            }
        }
        
        public static string ChlorineSolution {
            get {
                return ResourceManager.GetString("ChlorineSolution", resourceCulture);
            }
        }
        
        public static string ChloroaceticAcid {
            get {
                return ResourceManager.GetString("ChloroaceticAcid", resourceCulture);
            }
        }
        
        public static string Chloroethane {
            get {
                return ResourceManager.GetString("Chloroethane", resourceCulture);
            }
        }
        
        public static string Chloromethane {
            get {
                return ResourceManager.GetString("Chloromethane", resourceCulture);
            }
        }
        
        public static string ChlorosulphonicAcid {
            get {
                return ResourceManager.GetString("ChlorosulphonicAcid", resourceCulture);
            }
        }
        
        public static string CirculatingWater {
            get {
                return ResourceManager.GetString("CirculatingWater", resourceCulture);
            }
        }
        
        public static string CityGas {
            get {
                return ResourceManager.GetString("CityGas", resourceCulture);
            }
        }
        
        public static string CityWater {
            get {
                return ResourceManager.GetString("CityWater", resourceCulture);
            }
        }
        
        public static string Co2 {
            get {
                return ResourceManager.GetString("Co2", resourceCulture);
            }
        }
        
        public static string ColdAir {
            get {
                return ResourceManager.GetString("ColdAir", resourceCulture);
            }
        }
        
        public static string ColdWater {
            get {
                return ResourceManager.GetString("ColdWater", resourceCulture);
            }
        }
        
        public static string ColdWaterReturn {
            get {
                return ResourceManager.GetString("ColdWaterReturn", resourceCulture);
            }
        }
        
        public static string ColdWaterSupply {
            get {
                return ResourceManager.GetString("ColdWaterSupply", resourceCulture);
            }
        }
        
        public static string CompressedAir {
            get {
                return ResourceManager.GetString("CompressedAir", resourceCulture);
            }
        }
        
        public static string Condensate {
            get {
                return ResourceManager.GetString("Condensate", resourceCulture);
            }
        }
        
        public static string CondensateDrain {
            get {
                return ResourceManager.GetString("CondensateDrain", resourceCulture);
            }
        }
        
        public static string CondensatePumpDischarge {
            get {
                return ResourceManager.GetString("CondensatePumpDischarge", resourceCulture);
            }
        }
        
        public static string CondensateReturn {
            get {
                return ResourceManager.GetString("CondensateReturn", resourceCulture);
            }
        }
        
        public static string CondensateSupply {
            get {
                return ResourceManager.GetString("CondensateSupply", resourceCulture);
            }
        }
        
        public static string CondenserWater {
            get {
                return ResourceManager.GetString("CondenserWater", resourceCulture);
            }
        }
        
        public static string CondenserWaterReturn {
            get {
                return ResourceManager.GetString("CondenserWaterReturn", resourceCulture);
            }
        }
        
        public static string CondenserWaterSupply {
            get {
                return ResourceManager.GetString("CondenserWaterSupply", resourceCulture);
            }
        }
        
        public static string CoolingGas {
            get {
                return ResourceManager.GetString("CoolingGas", resourceCulture);
            }
        }
        
        public static string CoolingWater {
            get {
                return ResourceManager.GetString("CoolingWater", resourceCulture);
            }
        }
        
        public static string CoolingWaterReturn {
            get {
                return ResourceManager.GetString("CoolingWaterReturn", resourceCulture);
            }
        }
        
        public static string CoolingWaterSupply {
            get {
                return ResourceManager.GetString("CoolingWaterSupply", resourceCulture);
            }
        }
        
        public static string CrudeOil {
            get {
                return ResourceManager.GetString("CrudeOil", resourceCulture);
            }
        }
        
        public static string Cyclohexane {
            get {
                return ResourceManager.GetString("Cyclohexane", resourceCulture);
            }
        }
        
        public static string Cyclohexanol {
            get {
                return ResourceManager.GetString("Cyclohexanol", resourceCulture);
            }
        }
        
        public static string Cyclopentane {
            get {
                return ResourceManager.GetString("Cyclopentane", resourceCulture);
            }
        }
        
        public static string Cyclopropane {
            get {
                return ResourceManager.GetString("Cyclopropane", resourceCulture);
            }
        }
        
        public static string DecarbonatizedWater {
            get {
                return ResourceManager.GetString("DecarbonatizedWater", resourceCulture);
            }
        }
        
        public static string DeionizedWater {
            get {
                return ResourceManager.GetString("DeionizedWater", resourceCulture);
            }
        }
        
        public static string DeionizedWaterReturn {
            get {
                return ResourceManager.GetString("DeionizedWaterReturn", resourceCulture);
            }
        }
        
        public static string DeionizedWaterSupply {
            get {
                return ResourceManager.GetString("DeionizedWaterSupply", resourceCulture);
            }
        }
        
        public static string DemineralisedWater {
            get {
                return ResourceManager.GetString("DemineralisedWater", resourceCulture);
            }
        }
        
        public static string Detergent {
            get {
                return ResourceManager.GetString("Detergent", resourceCulture);
            }
        }
        
        public static string DichloroaceticAcid {
            get {
                return ResourceManager.GetString("DichloroaceticAcid", resourceCulture);
            }
        }
        
        public static string Diesel {
            get {
                return ResourceManager.GetString("Diesel", resourceCulture);
            }
        }
        
        public static string DieselFuel {
            get {
                return ResourceManager.GetString("DieselFuel", resourceCulture);
            }
        }
        
        public static string DieselOil {
            get {
                return ResourceManager.GetString("DieselOil", resourceCulture);
            }
        }
        
        public static string DigestedSludge {
            get {
                return ResourceManager.GetString("DigestedSludge", resourceCulture);
            }
        }
        
        public static string DigesterGas {
            get {
                return ResourceManager.GetString("DigesterGas", resourceCulture);
            }
        }
        
        public static string DilutedAcid {
            get {
                return ResourceManager.GetString("DilutedAcid", resourceCulture);
            }
        }
        
        public static string DilutedSulphuricAcid {
            get {
                return ResourceManager.GetString("DilutedSulphuricAcid", resourceCulture);
            }
        }
        
        public static string Dimethylamine {
            get {
                return ResourceManager.GetString("Dimethylamine", resourceCulture);
            }
        }
        
        public static string DimethylEther {
            get {
                return ResourceManager.GetString("DimethylEther", resourceCulture);
            }
        }
        
        public static string Discharge {
            get {
                return ResourceManager.GetString("Discharge", resourceCulture);
            }
        }
        
        public static string DistilledWater {
            get {
                return ResourceManager.GetString("DistilledWater", resourceCulture);
            }
        }
        
        public static string Domestic {
            get {
                return ResourceManager.GetString("Domestic", resourceCulture);
            }
        }
        
        public static string DomesticColdWater {
            get {
                return ResourceManager.GetString("DomesticColdWater", resourceCulture);
            }
        }
        
        public static string DomesticColdWaterReturn {
            get {
                return ResourceManager.GetString("DomesticColdWaterReturn", resourceCulture);
            }
        }
        
        public static string DomesticColdWaterSupply {
            get {
                return ResourceManager.GetString("DomesticColdWaterSupply", resourceCulture);
            }
        }
        
        public static string DomesticHotWater {
            get {
                return ResourceManager.GetString("DomesticHotWater", resourceCulture);
            }
        }
        
        public static string DomesticHotWaterFlow {
            get {
                return ResourceManager.GetString("DomesticHotWaterFlow", resourceCulture);
            }
        }
        
        public static string DomesticHotWaterReturn {
            get {
                return ResourceManager.GetString("DomesticHotWaterReturn", resourceCulture);
            }
        }
        
        public static string DomesticHotWaterSupply {
            get {
                return ResourceManager.GetString("DomesticHotWaterSupply", resourceCulture);
            }
        }
        
        public static string DomesticWater {
            get {
                return ResourceManager.GetString("DomesticWater", resourceCulture);
            }
        }
        
        public static string Drain {
            get {
                return ResourceManager.GetString("Drain", resourceCulture);
            }
        }
        
        public static string DrainAcid {
            get {
                return ResourceManager.GetString("DrainAcid", resourceCulture);
            }
        }
        
        public static string DrainAlkali {
            get {
                return ResourceManager.GetString("DrainAlkali", resourceCulture);
            }
        }
        
        public static string DrainWater {
            get {
                return ResourceManager.GetString("DrainWater", resourceCulture);
            }
        }
        
        public static string DrinkingWater {
            get {
                return ResourceManager.GetString("DrinkingWater", resourceCulture);
            }
        }
        
        public static string DryAir {
            get {
                return ResourceManager.GetString("DryAir", resourceCulture);
            }
        }
        
        public static string DryingAir {
            get {
                return ResourceManager.GetString("DryingAir", resourceCulture);
            }
        }
        
        public static string DryNitrogenGas {
            get {
                return ResourceManager.GetString("DryNitrogenGas", resourceCulture);
            }
        }
        
        public static string DualTemperature {
            get {
                return ResourceManager.GetString("DualTemperature", resourceCulture);
            }
        }
        
        public static string Dye {
            get {
                return ResourceManager.GetString("Dye", resourceCulture);
            }
        }
        
        public static string Effluent {
            get {
                return ResourceManager.GetString("Effluent", resourceCulture);
            }
        }
        
        public static string ElectricTraced {
            get {
                return ResourceManager.GetString("ElectricTraced", resourceCulture);
            }
        }
        
        public static string EngineOil {
            get {
                return ResourceManager.GetString("EngineOil", resourceCulture);
            }
        }
        
        public static string Ethane {
            get {
                return ResourceManager.GetString("Ethane", resourceCulture);
            }
        }
        
        public static string Ethanol {
            get {
                return ResourceManager.GetString("Ethanol", resourceCulture);
            }
        }
        
        public static string Ethylamine {
            get {
                return ResourceManager.GetString("Ethylamine", resourceCulture);
            }
        }
        
        public static string Ethylene {
            get {
                return ResourceManager.GetString("Ethylene", resourceCulture);
            }
        }
        
        public static string EthyleneGas {
            get {
                return ResourceManager.GetString("EthyleneGas", resourceCulture);
            }
        }
        
        public static string EthyleneOxide {
            get {
                return ResourceManager.GetString("EthyleneOxide", resourceCulture);
            }
        }
        
        public static string Exhaust {
            get {
                return ResourceManager.GetString("Exhaust", resourceCulture);
            }
        }
        
        public static string ExhaustAir {
            get {
                return ResourceManager.GetString("ExhaustAir", resourceCulture);
            }
        }
        
        public static string ExhaustIntake {
            get {
                return ResourceManager.GetString("ExhaustIntake", resourceCulture);
            }
        }
        
        public static string ExhaustSteam {
            get {
                return ResourceManager.GetString("ExhaustSteam", resourceCulture);
            }
        }
        
        public static string FarenheitPlaceholder {
            get {
                return ResourceManager.GetString("FarenheitPlaceholder", resourceCulture);
            }
        }
        
        public static string Feed {
            get {
                return ResourceManager.GetString("Feed", resourceCulture);
            }
        }
        
        public static string FilteredWater {
            get {
                return ResourceManager.GetString("FilteredWater", resourceCulture);
            }
        }
        
        public static string Filtrate {
            get {
                return ResourceManager.GetString("Filtrate", resourceCulture);
            }
        }
        
        public static string FireAutoSprinklers {
            get {
                return ResourceManager.GetString("FireAutoSprinklers", resourceCulture);
            }
        }
        
        public static string FireDryStandpipe {
            get {
                return ResourceManager.GetString("FireDryStandpipe", resourceCulture);
            }
        }
        
        public static string FireExtinguishing {
            get {
                return ResourceManager.GetString("FireExtinguishing", resourceCulture);
            }
        }
        
        public static string FireMain {
            get {
                return ResourceManager.GetString("FireMain", resourceCulture);
            }
        }
        
        public static string FireProtectionWater {
            get {
                return ResourceManager.GetString("FireProtectionWater", resourceCulture);
            }
        }
        
        public static string FloorDrain {
            get {
                return ResourceManager.GetString("FloorDrain", resourceCulture);
            }
        }
        
        public static string Fluorine {
            get {
                return ResourceManager.GetString("Fluorine", resourceCulture);
            }
        }
        
        public static string FluorosulphonicAcid {
            get {
                return ResourceManager.GetString("FluorosulphonicAcid", resourceCulture);
            }
        }
        
        public static string Formaldehyde {
            get {
                return ResourceManager.GetString("Formaldehyde", resourceCulture);
            }
        }
        
        public static string FormicAcid {
            get {
                return ResourceManager.GetString("FormicAcid", resourceCulture);
            }
        }
        
        public static string Freon {
            get {
                return ResourceManager.GetString("Freon", resourceCulture);
            }
        }
        
        public static string Freon12 {
            get {
                return ResourceManager.GetString("Freon12", resourceCulture);
            }
        }
        
        public static string FreshWater {
            get {
                return ResourceManager.GetString("FreshWater", resourceCulture);
            }
        }
        
        public static string Fuel {
            get {
                return ResourceManager.GetString("Fuel", resourceCulture);
            }
        }
        
        public static string FuelGas {
            get {
                return ResourceManager.GetString("FuelGas", resourceCulture);
            }
        }
        
        public static string FuelOil {
            get {
                return ResourceManager.GetString("FuelOil", resourceCulture);
            }
        }
        
        public static string FuelOilReturn {
            get {
                return ResourceManager.GetString("FuelOilReturn", resourceCulture);
            }
        }
        
        public static string FuelOilSupply {
            get {
                return ResourceManager.GetString("FuelOilSupply", resourceCulture);
            }
        }
        
        public static string FuelOilVent {
            get {
                return ResourceManager.GetString("FuelOilVent", resourceCulture);
            }
        }
        
        public static string FuelReturn {
            get {
                return ResourceManager.GetString("FuelReturn", resourceCulture);
            }
        }
        
        public static string FuelSupply {
            get {
                return ResourceManager.GetString("FuelSupply", resourceCulture);
            }
        }
        
        public static string FumaricAcid {
            get {
                return ResourceManager.GetString("FumaricAcid", resourceCulture);
            }
        }
        
        public static string Gas {
            get {
                return ResourceManager.GetString("Gas", resourceCulture);
            }
        }
        
        public static string GasAirMixture {
            get {
                return ResourceManager.GetString("GasAirMixture", resourceCulture);
            }
        }
        
        public static string Gasoline {
            get {
                return ResourceManager.GetString("Gasoline", resourceCulture);
            }
        }
        
        public static string GeneratorGas {
            get {
                return ResourceManager.GetString("GeneratorGas", resourceCulture);
            }
        }
        
        public static string Glycol {
            get {
                return ResourceManager.GetString("Glycol", resourceCulture);
            }
        }
        
        public static string GlycolReturn {
            get {
                return ResourceManager.GetString("GlycolReturn", resourceCulture);
            }
        }
        
        public static string GlycolSupply {
            get {
                return ResourceManager.GetString("GlycolSupply", resourceCulture);
            }
        }
        
        public static string GreenLiquor {
            get {
                return ResourceManager.GetString("GreenLiquor", resourceCulture);
            }
        }
        
        public static string Halon {
            get {
                return ResourceManager.GetString("Halon", resourceCulture);
            }
        }
        
        public static string HardWater {
            get {
                return ResourceManager.GetString("HardWater", resourceCulture);
            }
        }
        
        public static string Hcl {
            get {
                return ResourceManager.GetString("Hcl", resourceCulture);
            }
        }
        
        public static string Heating {
            get {
                return ResourceManager.GetString("Heating", resourceCulture);
            }
        }
        
        public static string HeatingGas {
            get {
                return ResourceManager.GetString("HeatingGas", resourceCulture);
            }
        }
        
        public static string HeatingOil {
            get {
                return ResourceManager.GetString("HeatingOil", resourceCulture);
            }
        }
        
        public static string HeatingReturn {
            get {
                return ResourceManager.GetString("HeatingReturn", resourceCulture);
            }
        }
        
        public static string HeatingSteam {
            get {
                return ResourceManager.GetString("HeatingSteam", resourceCulture);
            }
        }
        
        public static string HeatingSupply {
            get {
                return ResourceManager.GetString("HeatingSupply", resourceCulture);
            }
        }
        
        public static string HeatingWater {
            get {
                return ResourceManager.GetString("HeatingWater", resourceCulture);
            }
        }
        
        public static string HeatingWaterReturn {
            get {
                return ResourceManager.GetString("HeatingWaterReturn", resourceCulture);
            }
        }
        
        public static string HeatingWaterSupply {
            get {
                return ResourceManager.GetString("HeatingWaterSupply", resourceCulture);
            }
        }
        
        public static string Helium {
            get {
                return ResourceManager.GetString("Helium", resourceCulture);
            }
        }
        
        public static string Hexane {
            get {
                return ResourceManager.GetString("Hexane", resourceCulture);
            }
        }
        
        public static string HighPressure {
            get {
                return ResourceManager.GetString("HighPressure", resourceCulture);
            }
        }
        
        public static string HighPressureAir {
            get {
                return ResourceManager.GetString("HighPressureAir", resourceCulture);
            }
        }
        
        public static string HighPressureCondensate {
            get {
                return ResourceManager.GetString("HighPressureCondensate", resourceCulture);
            }
        }
        
        public static string HighPressureGas {
            get {
                return ResourceManager.GetString("HighPressureGas", resourceCulture);
            }
        }
        
        public static string HighPressureNaturalGas {
            get {
                return ResourceManager.GetString("HighPressureNaturalGas", resourceCulture);
            }
        }
        
        public static string HighPressureNitrogen {
            get {
                return ResourceManager.GetString("HighPressureNitrogen", resourceCulture);
            }
        }
        
        public static string HighPressureSteam {
            get {
                return ResourceManager.GetString("HighPressureSteam", resourceCulture);
            }
        }
        
        public static string HighPressureWater {
            get {
                return ResourceManager.GetString("HighPressureWater", resourceCulture);
            }
        }
        
        public static string HighTemperatureHotWater {
            get {
                return ResourceManager.GetString("HighTemperatureHotWater", resourceCulture);
            }
        }
        
        public static string Hot {
            get {
                return ResourceManager.GetString("Hot", resourceCulture);
            }
        }
        
        public static string HotAir {
            get {
                return ResourceManager.GetString("HotAir", resourceCulture);
            }
        }
        
        public static string HotGas {
            get {
                return ResourceManager.GetString("HotGas", resourceCulture);
            }
        }
        
        public static string HotWater {
            get {
                return ResourceManager.GetString("HotWater", resourceCulture);
            }
        }
        
        public static string HotWaterAbove100Celsius {
            get {
                return ResourceManager.GetString("HotWaterAbove100Celsius", resourceCulture);
            }
        }
        
        public static string HotWaterRecirculation {
            get {
                return ResourceManager.GetString("HotWaterRecirculation", resourceCulture);
            }
        }
        
        public static string HotWaterReturn {
            get {
                return ResourceManager.GetString("HotWaterReturn", resourceCulture);
            }
        }
        
        public static string HotWaterSupply {
            get {
                return ResourceManager.GetString("HotWaterSupply", resourceCulture);
            }
        }
        
        public static string HotWaterUnder100Celsius {
            get {
                return ResourceManager.GetString("HotWaterUnder100Celsius", resourceCulture);
            }
        }
        
        public static string HouseVacuum {
            get {
                return ResourceManager.GetString("HouseVacuum", resourceCulture);
            }
        }
        
        public static string HpSteam {
            get {
                return ResourceManager.GetString("HpSteam", resourceCulture);
            }
        }
        
        public static string HvacReturn {
            get {
                return ResourceManager.GetString("HvacReturn", resourceCulture);
            }
        }
        
        public static string HvacSupply {
            get {
                return ResourceManager.GetString("HvacSupply", resourceCulture);
            }
        }
        
        public static string HydraulicFluid {
            get {
                return ResourceManager.GetString("HydraulicFluid", resourceCulture);
            }
        }
        
        public static string HydraulicLine {
            get {
                return ResourceManager.GetString("HydraulicLine", resourceCulture);
            }
        }
        
        public static string HydraulicOil {
            get {
                return ResourceManager.GetString("HydraulicOil", resourceCulture);
            }
        }
        
        public static string HydraulicReturn {
            get {
                return ResourceManager.GetString("HydraulicReturn", resourceCulture);
            }
        }
        
        public static string HydraulicSupply {
            get {
                return ResourceManager.GetString("HydraulicSupply", resourceCulture);
            }
        }
        
        public static string HydrobromicAcid {
            get {
                return ResourceManager.GetString("HydrobromicAcid", resourceCulture);
            }
        }
        
        public static string HydrochloricAcid {
            get {
                return ResourceManager.GetString("HydrochloricAcid", resourceCulture);
            }
        }
        
        public static string Hydrogen {
            get {
                return ResourceManager.GetString("Hydrogen", resourceCulture);
            }
        }
        
        public static string HydrogenChloride {
            get {
                return ResourceManager.GetString("HydrogenChloride", resourceCulture);
            }
        }
        
        public static string HydrogenCyanide {
            get {
                return ResourceManager.GetString("HydrogenCyanide", resourceCulture);
            }
        }
        
        public static string HydrogenFluoride {
            get {
                return ResourceManager.GetString("HydrogenFluoride", resourceCulture);
            }
        }
        
        public static string HydrogenPeroxide {
            get {
                return ResourceManager.GetString("HydrogenPeroxide", resourceCulture);
            }
        }
        
        public static string HydrogenSulphide {
            get {
                return ResourceManager.GetString("HydrogenSulphide", resourceCulture);
            }
        }
        
        public static string IndustrialColdWaterReturn {
            get {
                return ResourceManager.GetString("IndustrialColdWaterReturn", resourceCulture);
            }
        }
        
        public static string IndustrialHotWater {
            get {
                return ResourceManager.GetString("IndustrialHotWater", resourceCulture);
            }
        }
        
        public static string IndustrialSteam {
            get {
                return ResourceManager.GetString("IndustrialSteam", resourceCulture);
            }
        }
        
        public static string IndustrialWater {
            get {
                return ResourceManager.GetString("IndustrialWater", resourceCulture);
            }
        }
        
        public static string InertGas {
            get {
                return ResourceManager.GetString("InertGas", resourceCulture);
            }
        }
        
        public static string Inlet {
            get {
                return ResourceManager.GetString("Inlet", resourceCulture);
            }
        }
        
        public static string InstrumentAir {
            get {
                return ResourceManager.GetString("InstrumentAir", resourceCulture);
            }
        }
        
        public static string Kerosene {
            get {
                return ResourceManager.GetString("Kerosene", resourceCulture);
            }
        }
        
        public static string LabCompressedAir {
            get {
                return ResourceManager.GetString("LabCompressedAir", resourceCulture);
            }
        }
        
        public static string LabVacuum {
            get {
                return ResourceManager.GetString("LabVacuum", resourceCulture);
            }
        }
        
        public static string LabVent {
            get {
                return ResourceManager.GetString("LabVent", resourceCulture);
            }
        }
        
        public static string LabWaste {
            get {
                return ResourceManager.GetString("LabWaste", resourceCulture);
            }
        }
        
        public static string LbSteamPlaceholder {
            get {
                return ResourceManager.GetString("LbSteamPlaceholder", resourceCulture);
            }
        }
        
        public static string LiquidNitrogen {
            get {
                return ResourceManager.GetString("LiquidNitrogen", resourceCulture);
            }
        }
        
        public static string LowPressure {
            get {
                return ResourceManager.GetString("LowPressure", resourceCulture);
            }
        }
        
        public static string LowPressureAir {
            get {
                return ResourceManager.GetString("LowPressureAir", resourceCulture);
            }
        }
        
        public static string LowPressureCondensate {
            get {
                return ResourceManager.GetString("LowPressureCondensate", resourceCulture);
            }
        }
        
        public static string LowPressureGas {
            get {
                return ResourceManager.GetString("LowPressureGas", resourceCulture);
            }
        }
        
        public static string LowPressureNaturalGas {
            get {
                return ResourceManager.GetString("LowPressureNaturalGas", resourceCulture);
            }
        }
        
        public static string LowPressureNitrogen {
            get {
                return ResourceManager.GetString("LowPressureNitrogen", resourceCulture);
            }
        }
        
        public static string LowPressureSteam {
            get {
                return ResourceManager.GetString("LowPressureSteam", resourceCulture);
            }
        }
        
        public static string LowPressureWater {
            get {
                return ResourceManager.GetString("LowPressureWater", resourceCulture);
            }
        }
        
        public static string LubeOil {
            get {
                return ResourceManager.GetString("LubeOil", resourceCulture);
            }
        }
        
        public static string LubricatingOil {
            get {
                return ResourceManager.GetString("LubricatingOil", resourceCulture);
            }
        }
        
        public static string MakeUpWater {
            get {
                return ResourceManager.GetString("MakeUpWater", resourceCulture);
            }
        }
        
        public static string MaleicAcid {
            get {
                return ResourceManager.GetString("MaleicAcid", resourceCulture);
            }
        }
        
        public static string MedicalAir {
            get {
                return ResourceManager.GetString("MedicalAir", resourceCulture);
            }
        }
        
        public static string MedicalVacuum {
            get {
                return ResourceManager.GetString("MedicalVacuum", resourceCulture);
            }
        }
        
        public static string MediumPressure {
            get {
                return ResourceManager.GetString("MediumPressure", resourceCulture);
            }
        }
        
        public static string MediumPressureAir {
            get {
                return ResourceManager.GetString("MediumPressureAir", resourceCulture);
            }
        }
        
        public static string MediumPressureCondensate {
            get {
                return ResourceManager.GetString("MediumPressureCondensate", resourceCulture);
            }
        }
        
        public static string MediumPressureGas {
            get {
                return ResourceManager.GetString("MediumPressureGas", resourceCulture);
            }
        }
        
        public static string MediumPressureNaturalGas {
            get {
                return ResourceManager.GetString("MediumPressureNaturalGas", resourceCulture);
            }
        }
        
        public static string MediumPressureSteam {
            get {
                return ResourceManager.GetString("MediumPressureSteam", resourceCulture);
            }
        }
        
        public static string Methane {
            get {
                return ResourceManager.GetString("Methane", resourceCulture);
            }
        }
        
        public static string Methanol {
            get {
                return ResourceManager.GetString("Methanol", resourceCulture);
            }
        }
        
        public static string MethylAcetate {
            get {
                return ResourceManager.GetString("MethylAcetate", resourceCulture);
            }
        }
        
        public static string Milk {
            get {
                return ResourceManager.GetString("Milk", resourceCulture);
            }
        }
        
        public static string MillAir {
            get {
                return ResourceManager.GetString("MillAir", resourceCulture);
            }
        }
        
        public static string MillWater {
            get {
                return ResourceManager.GetString("MillWater", resourceCulture);
            }
        }
        
        public static string MineralWater {
            get {
                return ResourceManager.GetString("MineralWater", resourceCulture);
            }
        }
        
        public static string MixedGas {
            get {
                return ResourceManager.GetString("MixedGas", resourceCulture);
            }
        }
        
        public static string MotorOil {
            get {
                return ResourceManager.GetString("MotorOil", resourceCulture);
            }
        }
        
        public static string MuriaticAcid {
            get {
                return ResourceManager.GetString("MuriaticAcid", resourceCulture);
            }
        }
        
        public static string Naoh {
            get {
                return ResourceManager.GetString("Naoh", resourceCulture);
            }
        }
        
        public static string Naphtha {
            get {
                return ResourceManager.GetString("Naphtha", resourceCulture);
            }
        }
        
        public static string NaturalGas {
            get {
                return ResourceManager.GetString("NaturalGas", resourceCulture);
            }
        }
        
        public static string NitricAcid {
            get {
                return ResourceManager.GetString("NitricAcid", resourceCulture);
            }
        }
        
        public static string Nitrogen {
            get {
                return ResourceManager.GetString("Nitrogen", resourceCulture);
            }
        }
        
        public static string NitrogenDioxide {
            get {
                return ResourceManager.GetString("NitrogenDioxide", resourceCulture);
            }
        }
        
        public static string NitrousOxide {
            get {
                return ResourceManager.GetString("NitrousOxide", resourceCulture);
            }
        }
        
        public static string NonDrinkingWater {
            get {
                return ResourceManager.GetString("NonDrinkingWater", resourceCulture);
            }
        }
        
        public static string NonPotableWater {
            get {
                return ResourceManager.GetString("NonPotableWater", resourceCulture);
            }
        }
        
        public static string Octane {
            get {
                return ResourceManager.GetString("Octane", resourceCulture);
            }
        }
        
        public static string Oil {
            get {
                return ResourceManager.GetString("Oil", resourceCulture);
            }
        }
        
        public static string Outlet {
            get {
                return ResourceManager.GetString("Outlet", resourceCulture);
            }
        }
        
        public static string OutsideAir {
            get {
                return ResourceManager.GetString("OutsideAir", resourceCulture);
            }
        }
        
        public static string Overflow {
            get {
                return ResourceManager.GetString("Overflow", resourceCulture);
            }
        }
        
        public static string OverheatedSteam {
            get {
                return ResourceManager.GetString("OverheatedSteam", resourceCulture);
            }
        }
        
        public static string OxalicAcid {
            get {
                return ResourceManager.GetString("OxalicAcid", resourceCulture);
            }
        }
        
        public static string Oxygen {
            get {
                return ResourceManager.GetString("Oxygen", resourceCulture);
            }
        }
        
        public static string Pentachlorophenol {
            get {
                return ResourceManager.GetString("Pentachlorophenol", resourceCulture);
            }
        }
        
        public static string PerchloricAcid {
            get {
                return ResourceManager.GetString("PerchloricAcid", resourceCulture);
            }
        }
        
        public static string Peroxide {
            get {
                return ResourceManager.GetString("Peroxide", resourceCulture);
            }
        }
        
        public static string Petrol {
            get {
                return ResourceManager.GetString("Petrol", resourceCulture);
            }
        }
        
        public static string Phenol {
            get {
                return ResourceManager.GetString("Phenol", resourceCulture);
            }
        }
        
        public static string PhosphoricAcid {
            get {
                return ResourceManager.GetString("PhosphoricAcid", resourceCulture);
            }
        }
        
        public static string PlantAir {
            get {
                return ResourceManager.GetString("PlantAir", resourceCulture);
            }
        }
        
        public static string PlantWater {
            get {
                return ResourceManager.GetString("PlantWater", resourceCulture);
            }
        }
        
        public static string PlumbingVent {
            get {
                return ResourceManager.GetString("PlumbingVent", resourceCulture);
            }
        }
        
        public static string PollutedAcid {
            get {
                return ResourceManager.GetString("PollutedAcid", resourceCulture);
            }
        }
        
        public static string PollutedWater {
            get {
                return ResourceManager.GetString("PollutedWater", resourceCulture);
            }
        }
        
        public static string Polymer {
            get {
                return ResourceManager.GetString("Polymer", resourceCulture);
            }
        }
        
        public static string Potable {
            get {
                return ResourceManager.GetString("Potable", resourceCulture);
            }
        }
        
        public static string PotableWater {
            get {
                return ResourceManager.GetString("PotableWater", resourceCulture);
            }
        }
        
        public static string Potassium {
            get {
                return ResourceManager.GetString("Potassium", resourceCulture);
            }
        }
        
        public static string PotassiumHydroxide {
            get {
                return ResourceManager.GetString("PotassiumHydroxide", resourceCulture);
            }
        }
        
        public static string PotassiumHydroxide1 {
            get {
                return ResourceManager.GetString("PotassiumHydroxide1", resourceCulture);
            }
        }
        
        public static string PressurizedAir {
            get {
                return ResourceManager.GetString("PressurizedAir", resourceCulture);
            }
        }
        
        public static string Primary {
            get {
                return ResourceManager.GetString("Primary", resourceCulture);
            }
        }
        
        public static string PrimarySludge {
            get {
                return ResourceManager.GetString("PrimarySludge", resourceCulture);
            }
        }
        
        public static string Process {
            get {
                return ResourceManager.GetString("Process", resourceCulture);
            }
        }
        
        public static string ProcessedWater {
            get {
                return ResourceManager.GetString("ProcessedWater", resourceCulture);
            }
        }
        
        public static string ProcessWater {
            get {
                return ResourceManager.GetString("ProcessWater", resourceCulture);
            }
        }
        
        public static string Propane {
            get {
                return ResourceManager.GetString("Propane", resourceCulture);
            }
        }
        
        public static string PropaneGas {
            get {
                return ResourceManager.GetString("PropaneGas", resourceCulture);
            }
        }
        
        public static string Propanol {
            get {
                return ResourceManager.GetString("Propanol", resourceCulture);
            }
        }
        
        public static string Pulp {
            get {
                return ResourceManager.GetString("Pulp", resourceCulture);
            }
        }
        
        public static string Pump {
            get {
                return ResourceManager.GetString("Pump", resourceCulture);
            }
        }
        
        public static string PureSteam {
            get {
                return ResourceManager.GetString("PureSteam", resourceCulture);
            }
        }
        
        public static string RadioactiveReturn {
            get {
                return ResourceManager.GetString("RadioactiveReturn", resourceCulture);
            }
        }
        
        public static string RadioactiveSupply {
            get {
                return ResourceManager.GetString("RadioactiveSupply", resourceCulture);
            }
        }
        
        public static string RadioactiveWater {
            get {
                return ResourceManager.GetString("RadioactiveWater", resourceCulture);
            }
        }
        
        public static string RainWater {
            get {
                return ResourceManager.GetString("RainWater", resourceCulture);
            }
        }
        
        public static string RawWater {
            get {
                return ResourceManager.GetString("RawWater", resourceCulture);
            }
        }
        
        public static string Recirculated {
            get {
                return ResourceManager.GetString("Recirculated", resourceCulture);
            }
        }
        
        public static string Recovery {
            get {
                return ResourceManager.GetString("Recovery", resourceCulture);
            }
        }
        
        public static string RecuperatedOil {
            get {
                return ResourceManager.GetString("RecuperatedOil", resourceCulture);
            }
        }
        
        public static string RecycledGas {
            get {
                return ResourceManager.GetString("RecycledGas", resourceCulture);
            }
        }
        
        public static string RedLiquor {
            get {
                return ResourceManager.GetString("RedLiquor", resourceCulture);
            }
        }
        
        public static string RefinedOil {
            get {
                return ResourceManager.GetString("RefinedOil", resourceCulture);
            }
        }
        
        public static string Refrigerant12 {
            get {
                return ResourceManager.GetString("Refrigerant12", resourceCulture);
            }
        }
        
        public static string Refrigerant22 {
            get {
                return ResourceManager.GetString("Refrigerant22", resourceCulture);
            }
        }
        
        public static string Refrigerant502 {
            get {
                return ResourceManager.GetString("Refrigerant502", resourceCulture);
            }
        }
        
        public static string RefrigerantDischarge {
            get {
                return ResourceManager.GetString("RefrigerantDischarge", resourceCulture);
            }
        }
        
        public static string RefrigerantLiquor {
            get {
                return ResourceManager.GetString("RefrigerantLiquor", resourceCulture);
            }
        }
        
        public static string RefrigerantSuction {
            get {
                return ResourceManager.GetString("RefrigerantSuction", resourceCulture);
            }
        }
        
        public static string RefrigeratedLiquid {
            get {
                return ResourceManager.GetString("RefrigeratedLiquid", resourceCulture);
            }
        }
        
        public static string RefrigeratedWater {
            get {
                return ResourceManager.GetString("RefrigeratedWater", resourceCulture);
            }
        }
        
        public static string Refrigeration {
            get {
                return ResourceManager.GetString("Refrigeration", resourceCulture);
            }
        }
        
        public static string RegeneratedAcid {
            get {
                return ResourceManager.GetString("RegeneratedAcid", resourceCulture);
            }
        }
        
        public static string ReheatWaterReturn {
            get {
                return ResourceManager.GetString("ReheatWaterReturn", resourceCulture);
            }
        }
        
        public static string ReheatWaterSupply {
            get {
                return ResourceManager.GetString("ReheatWaterSupply", resourceCulture);
            }
        }
        
        public static string Relief {
            get {
                return ResourceManager.GetString("Relief", resourceCulture);
            }
        }
        
        public static string ReliefAir {
            get {
                return ResourceManager.GetString("ReliefAir", resourceCulture);
            }
        }
        
        public static string Residue {
            get {
                return ResourceManager.GetString("Residue", resourceCulture);
            }
        }
        
        public static string RetActivatedSludge {
            get {
                return ResourceManager.GetString("RetActivatedSludge", resourceCulture);
            }
        }
        
        public static string Return {
            get {
                return ResourceManager.GetString("Return", resourceCulture);
            }
        }
        
        public static string RiverWater {
            get {
                return ResourceManager.GetString("RiverWater", resourceCulture);
            }
        }
        
        public static string RoofDrain {
            get {
                return ResourceManager.GetString("RoofDrain", resourceCulture);
            }
        }
        
        public static string SaltWater {
            get {
                return ResourceManager.GetString("SaltWater", resourceCulture);
            }
        }
        
        public static string SanitaryDrain {
            get {
                return ResourceManager.GetString("SanitaryDrain", resourceCulture);
            }
        }
        
        public static string SanitarySewer {
            get {
                return ResourceManager.GetString("SanitarySewer", resourceCulture);
            }
        }
        
        public static string SanitaryVent {
            get {
                return ResourceManager.GetString("SanitaryVent", resourceCulture);
            }
        }
        
        public static string SanitaryWaste {
            get {
                return ResourceManager.GetString("SanitaryWaste", resourceCulture);
            }
        }
        
        public static string SaturatedSteam {
            get {
                return ResourceManager.GetString("SaturatedSteam", resourceCulture);
            }
        }
        
        public static string SealWater {
            get {
                return ResourceManager.GetString("SealWater", resourceCulture);
            }
        }
        
        public static string Secondary {
            get {
                return ResourceManager.GetString("Secondary", resourceCulture);
            }
        }
        
        public static string ServiceAir {
            get {
                return ResourceManager.GetString("ServiceAir", resourceCulture);
            }
        }
        
        public static string ServiceWater {
            get {
                return ResourceManager.GetString("ServiceWater", resourceCulture);
            }
        }
        
        public static string Sewage {
            get {
                return ResourceManager.GetString("Sewage", resourceCulture);
            }
        }
        
        public static string Sewer {
            get {
                return ResourceManager.GetString("Sewer", resourceCulture);
            }
        }
        
        public static string SilverNitrate {
            get {
                return ResourceManager.GetString("SilverNitrate", resourceCulture);
            }
        }
        
        public static string Sludge {
            get {
                return ResourceManager.GetString("Sludge", resourceCulture);
            }
        }
        
        public static string Slurry {
            get {
                return ResourceManager.GetString("Slurry", resourceCulture);
            }
        }
        
        public static string Soap {
            get {
                return ResourceManager.GetString("Soap", resourceCulture);
            }
        }
        
        public static string SodiumCarbonate {
            get {
                return ResourceManager.GetString("SodiumCarbonate", resourceCulture);
            }
        }
        
        public static string SodiumChlorate {
            get {
                return ResourceManager.GetString("SodiumChlorate", resourceCulture);
            }
        }
        
        public static string SodiumFluoride {
            get {
                return ResourceManager.GetString("SodiumFluoride", resourceCulture);
            }
        }
        
        public static string SodiumHydroxide {
            get {
                return ResourceManager.GetString("SodiumHydroxide", resourceCulture);
            }
        }
        
        public static string SodiumHypochlorite {
            get {
                return ResourceManager.GetString("SodiumHypochlorite", resourceCulture);
            }
        }
        
        public static string SodiumNitrite {
            get {
                return ResourceManager.GetString("SodiumNitrite", resourceCulture);
            }
        }
        
        public static string SodiumPeroxide {
            get {
                return ResourceManager.GetString("SodiumPeroxide", resourceCulture);
            }
        }
        
        public static string SoftWater {
            get {
                return ResourceManager.GetString("SoftWater", resourceCulture);
            }
        }
        
        public static string Solvent {
            get {
                return ResourceManager.GetString("Solvent", resourceCulture);
            }
        }
        
        public static string SpentAcid {
            get {
                return ResourceManager.GetString("SpentAcid", resourceCulture);
            }
        }
        
        public static string SprinklerFire {
            get {
                return ResourceManager.GetString("SprinklerFire", resourceCulture);
            }
        }
        
        public static string Sprinklers {
            get {
                return ResourceManager.GetString("Sprinklers", resourceCulture);
            }
        }
        
        public static string SprinklerWater {
            get {
                return ResourceManager.GetString("SprinklerWater", resourceCulture);
            }
        }
        
        public static string Steam {
            get {
                return ResourceManager.GetString("Steam", resourceCulture);
            }
        }
        
        public static string SteamReturn {
            get {
                return ResourceManager.GetString("SteamReturn", resourceCulture);
            }
        }
        
        public static string SteamSupply {
            get {
                return ResourceManager.GetString("SteamSupply", resourceCulture);
            }
        }
        
        public static string SterileAir {
            get {
                return ResourceManager.GetString("SterileAir", resourceCulture);
            }
        }
        
        public static string SterileCompressedAir {
            get {
                return ResourceManager.GetString("SterileCompressedAir", resourceCulture);
            }
        }
        
        public static string StormDrain {
            get {
                return ResourceManager.GetString("StormDrain", resourceCulture);
            }
        }
        
        public static string StormSewer {
            get {
                return ResourceManager.GetString("StormSewer", resourceCulture);
            }
        }
        
        public static string StormWater {
            get {
                return ResourceManager.GetString("StormWater", resourceCulture);
            }
        }
        
        public static string Suction {
            get {
                return ResourceManager.GetString("Suction", resourceCulture);
            }
        }
        
        public static string Sulfur {
            get {
                return ResourceManager.GetString("Sulfur", resourceCulture);
            }
        }
        
        public static string SulfurDioxide {
            get {
                return ResourceManager.GetString("SulfurDioxide", resourceCulture);
            }
        }
        
        public static string SulfurDioxideLiquid {
            get {
                return ResourceManager.GetString("SulfurDioxideLiquid", resourceCulture);
            }
        }
        
        public static string SulfuricAcid {
            get {
                return ResourceManager.GetString("SulfuricAcid", resourceCulture);
            }
        }
        
        public static string SulphamicAcid {
            get {
                return ResourceManager.GetString("SulphamicAcid", resourceCulture);
            }
        }
        
        public static string SulphurDioxide {
            get {
                return ResourceManager.GetString("SulphurDioxide", resourceCulture);
            }
        }
        
        public static string SulphuricAcid {
            get {
                return ResourceManager.GetString("SulphuricAcid", resourceCulture);
            }
        }
        
        public static string SulphuricAcid10Percent {
            get {
                return ResourceManager.GetString("SulphuricAcid10Percent", resourceCulture);
            }
        }
        
        public static string SulphuricAcid5Percent {
            get {
                return ResourceManager.GetString("SulphuricAcid5Percent", resourceCulture);
            }
        }
        
        public static string SulphuricAcid96Percent {
            get {
                return ResourceManager.GetString("SulphuricAcid96Percent", resourceCulture);
            }
        }
        
        public static string SumpPumpDischarge {
            get {
                return ResourceManager.GetString("SumpPumpDischarge", resourceCulture);
            }
        }
        
        public static string Supply {
            get {
                return ResourceManager.GetString("Supply", resourceCulture);
            }
        }
        
        public static string TankDrain {
            get {
                return ResourceManager.GetString("TankDrain", resourceCulture);
            }
        }
        
        public static string TankWater {
            get {
                return ResourceManager.GetString("TankWater", resourceCulture);
            }
        }
        
        public static string TemperedWater {
            get {
                return ResourceManager.GetString("TemperedWater", resourceCulture);
            }
        }
        
        public static string Tetrachloroethylene {
            get {
                return ResourceManager.GetString("Tetrachloroethylene", resourceCulture);
            }
        }
        
        public static string Thinner {
            get {
                return ResourceManager.GetString("Thinner", resourceCulture);
            }
        }
        
        public static string Toluene {
            get {
                return ResourceManager.GetString("Toluene", resourceCulture);
            }
        }
        
        public static string TowerWater {
            get {
                return ResourceManager.GetString("TowerWater", resourceCulture);
            }
        }
        
        public static string TowerWaterReturn {
            get {
                return ResourceManager.GetString("TowerWaterReturn", resourceCulture);
            }
        }
        
        public static string TowerWaterSupply {
            get {
                return ResourceManager.GetString("TowerWaterSupply", resourceCulture);
            }
        }
        
        public static string TownsWater {
            get {
                return ResourceManager.GetString("TownsWater", resourceCulture);
            }
        }
        
        public static string Transfer {
            get {
                return ResourceManager.GetString("Transfer", resourceCulture);
            }
        }
        
        public static string TreatedAir {
            get {
                return ResourceManager.GetString("TreatedAir", resourceCulture);
            }
        }
        
        public static string TreatedWater {
            get {
                return ResourceManager.GetString("TreatedWater", resourceCulture);
            }
        }
        
        public static string Trichloroeth {
            get {
                return ResourceManager.GetString("Trichloroeth", resourceCulture);
            }
        }
        
        public static string Trichloroethane {
            get {
                return ResourceManager.GetString("Trichloroethane", resourceCulture);
            }
        }
        
        public static string Trichloroethyle {
            get {
                return ResourceManager.GetString("Trichloroethyle", resourceCulture);
            }
        }
        
        public static string Trichloroethylene {
            get {
                return ResourceManager.GetString("Trichloroethylene", resourceCulture);
            }
        }
        
        public static string Turpentine {
            get {
                return ResourceManager.GetString("Turpentine", resourceCulture);
            }
        }
        
        public static string UnleadedPetrol {
            get {
                return ResourceManager.GetString("UnleadedPetrol", resourceCulture);
            }
        }
        
        public static string UnsafeWater {
            get {
                return ResourceManager.GetString("UnsafeWater", resourceCulture);
            }
        }
        
        public static string UsedSolvents {
            get {
                return ResourceManager.GetString("UsedSolvents", resourceCulture);
            }
        }
        
        public static string Vacuum {
            get {
                return ResourceManager.GetString("Vacuum", resourceCulture);
            }
        }
        
        public static string Valve {
            get {
                return ResourceManager.GetString("Valve", resourceCulture);
            }
        }
        
        public static string Vapor {
            get {
                return ResourceManager.GetString("Vapor", resourceCulture);
            }
        }
        
        public static string Vent {
            get {
                return ResourceManager.GetString("Vent", resourceCulture);
            }
        }
        
        public static string VentilationAir {
            get {
                return ResourceManager.GetString("VentilationAir", resourceCulture);
            }
        }
        
        public static string VinylChloride {
            get {
                return ResourceManager.GetString("VinylChloride", resourceCulture);
            }
        }
        
        public static string WarmWater {
            get {
                return ResourceManager.GetString("WarmWater", resourceCulture);
            }
        }
        
        public static string Waste {
            get {
                return ResourceManager.GetString("Waste", resourceCulture);
            }
        }
        
        public static string WasteActivatedSludge {
            get {
                return ResourceManager.GetString("WasteActivatedSludge", resourceCulture);
            }
        }
        
        public static string WasteOil {
            get {
                return ResourceManager.GetString("WasteOil", resourceCulture);
            }
        }
        
        public static string WasteWater {
            get {
                return ResourceManager.GetString("WasteWater", resourceCulture);
            }
        }
        
        public static string Water {
            get {
                return ResourceManager.GetString("Water", resourceCulture);
            }
        }
        
        public static string WaterVapor {
            get {
                return ResourceManager.GetString("WaterVapor", resourceCulture);
            }
        }
        
        public static string WeakBlackLiquor {
            get {
                return ResourceManager.GetString("WeakBlackLiquor", resourceCulture);
            }
        }
        
        public static string WeakWhiteLiquor {
            get {
                return ResourceManager.GetString("WeakWhiteLiquor", resourceCulture);
            }
        }
        
        public static string WetAir {
            get {
                return ResourceManager.GetString("WetAir", resourceCulture);
            }
        }
        
        public static string WhiteLiquor {
            get {
                return ResourceManager.GetString("WhiteLiquor", resourceCulture);
            }
        }
        
        public static string WhiteSpirit {
            get {
                return ResourceManager.GetString("WhiteSpirit", resourceCulture);
            }
        }
        
        public static string WhiteWater {
            get {
                return ResourceManager.GetString("WhiteWater", resourceCulture);
            }
        }
        
        public static string Xylene {
            get {
                return ResourceManager.GetString("Xylene", resourceCulture);
            }
        }
    }
}
