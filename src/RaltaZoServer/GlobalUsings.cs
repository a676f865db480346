// the parts name the shared enums both as Enums.X and, under using RaltaZo.Shared.Enums, as X
global using Enums = RaltaZo.Shared.Enums;
