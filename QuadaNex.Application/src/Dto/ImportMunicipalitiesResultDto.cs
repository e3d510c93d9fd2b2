/*
 * Immutable record of three import counts: cities added, municipalities added and entries skipped.
 */
namespace QuadaNex.Application.Dto;

public sealed record ImportMunicipalitiesResultDto(int CitiesAdded, int MunicipalitiesAdded, int Skipped);
