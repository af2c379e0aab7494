// ChangeTrackingHelper is built once, in 032 (ObvoTia.Helpers); 029's repeat of it
// (Helpers/ChangeTrackingHelper.cs) stays out of the build. The alias keeps the short name
// unambiguous in files that import both NorvoVio.Helpers and ObvoTia.Helpers.
global using ChangeTrackingHelper = ObvoTia.Helpers.ChangeTrackingHelper;
