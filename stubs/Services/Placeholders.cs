// Stand-in for the Prime31 and Evr plugin namespaces, which src/ imports but whose types it does not use.

namespace Prime31 {
	// Placeholder: a namespace is visible to another assembly only when it holds a public type.
	public static class Prime31Placeholder {}
}

namespace Evr {
	// Placeholder: a namespace is visible to another assembly only when it holds a public type.
	public static class EvrPlaceholder {}
}
